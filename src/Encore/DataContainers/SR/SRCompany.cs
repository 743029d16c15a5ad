namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A company's resupply settings: its client account and the environment of the outreach service, whether
    /// supply replacement is on and the outreach engine account it uses (null for none).
    /// </summary>
    public class SRCompany
    {
        public int CompanyID { get; set; }
        public string ClientID { get; set; }
        public string Environment { get; set; }
        public bool SystemSREnabled { get; set; }
        public int? OutreachAccountId { get; set; }
    }
}
