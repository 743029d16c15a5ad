using Encore.DataContainers;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>The outcome of an equipment item an EDI client sent, with its type and description.</summary>
    public class ImportedEquipment : ImportedEntity
    {
    }
}
