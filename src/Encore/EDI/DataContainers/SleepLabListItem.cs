/*
 * A sleep lab as the EDI entity lists show it.
 */
namespace Encore.EDI.DataContainers
{
    public class SleepLabListItem : EntityListItem
    {
    }
}
