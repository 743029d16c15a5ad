namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A company's resupply settings: its client account and the environment of the outreach service.
    /// </summary>
    public class SRCompany
    {
        public int CompanyID { get; set; }
        public string ClientID { get; set; }
        public string Environment { get; set; }
    }
}
