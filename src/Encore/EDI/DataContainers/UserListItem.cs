namespace Encore.EDI.DataContainers
{
    /// <summary>A user in an EDI entity list.</summary>
    public class UserListItem : EntityListItem
    {
    }
}
