namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A company's supply-replacement settings.
    /// </summary>
    public class SRCompany
    {
        public int CompanyId { get; set; }
        public bool SystemSREnabled { get; set; }

        /// <summary>The outreach engine account the company uses; null for none.</summary>
        public int? OutreachAccountId { get; set; }
    }
}
