/*
 * An office as the EDI entity lists show it.
 */
namespace Encore.EDI.DataContainers
{
    public class OfficeListItem : EntityListItem
    {
    }
}
