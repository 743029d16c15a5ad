/*
 * A physician as the EDI entity lists show it.
 */
namespace Encore.EDI.DataContainers
{
    public class PhysicianListItem : EntityListItem
    {
    }
}
