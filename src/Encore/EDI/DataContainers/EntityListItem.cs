namespace Encore.EDI.DataContainers
{
    /// <summary>An entity as the EDI entity lists show it.</summary>
    public class EntityListItem : EDIEntity
    {
        /// <summary>The name; people as "LastName, FirstName".</summary>
        public string Name { get; set; }

        public EncoreListItemSerializationVersion SerializationVersion { get; set; }
    }
}
