namespace Encore.EDI.DataContainers.Import
{
    /// <summary>An old entity id against its Encore id.</summary>
    public class EntityMapping
    {
        public EntityType EntityType { get; set; }
        public int LegacyId { get; set; }
        public int EncoreId { get; set; }
        public int JobSetId { get; set; }
    }
}
