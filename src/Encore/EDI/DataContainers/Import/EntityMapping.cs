namespace Encore.EDI.DataContainers.Import
{
    /// <summary>An entity's id in the older installation against its Encore id.</summary>
    public class EntityMapping
    {
        public EntityType EntityType { get; set; }
        public int LegacyId { get; set; }
        public int EncoreId { get; set; }
        public int JobSetId { get; set; }
    }
}
