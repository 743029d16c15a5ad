/*
 * An insurance provider as the EDI entity lists show it.
 */
namespace Encore.EDI.DataContainers
{
    public class InsuranceProviderListItem : EntityListItem
    {
    }
}
