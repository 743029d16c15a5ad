/*
 * A user as the EDI entity lists show it.
 */
namespace Encore.EDI.DataContainers
{
    public class UserListItem : EntityListItem
    {
    }
}
