namespace Encore.EDI.DataContainers.Import
{
    /// <summary>The outcome of an equipment item an EDI client sent.</summary>
    public class ImportedEquipment : ImportedEntity
    {
    }
}
