namespace Encore.EDI.DataContainers
{
    /// <summary>An office in an EDI entity list.</summary>
    public class OfficeListItem : EntityListItem
    {
    }
}
