namespace Encore.EDI.DataContainers
{
    /// <summary>A physician in an EDI entity list.</summary>
    public class PhysicianListItem : EntityListItem
    {
    }
}
