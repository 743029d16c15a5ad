namespace Encore.EDI.DataContainers
{
    /// <summary>The second form of the list: inactive items too, with their state.</summary>
    public class InsuranceProviderListItem2 : InsuranceProviderListItem
    {
        public bool IsActive { get; set; }
    }
}
