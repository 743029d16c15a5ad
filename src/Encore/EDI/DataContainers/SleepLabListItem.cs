namespace Encore.EDI.DataContainers
{
    /// <summary>A sleep lab in an EDI entity list.</summary>
    public class SleepLabListItem : EntityListItem
    {
    }
}
