namespace Encore.EDI.DataContainers
{
    /// <summary>An insurance provider in an EDI entity list.</summary>
    public class InsuranceProviderListItem : EntityListItem
    {
    }
}
