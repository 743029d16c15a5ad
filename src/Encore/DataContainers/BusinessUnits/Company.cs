namespace Encore.DataContainers.BusinessUnits
{
    /// <summary>
    /// A customer company of the installation as product support keeps it.
    /// </summary>
    public class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public CompanyTypes Type { get; set; }
        public Country ShippedToCountry { get; set; }
        public string ShipToCompanyID { get; set; }
        public string SoldToCompanyID { get; set; }

        /// <summary>The feature set the company has; 0 for none.</summary>
        public int FeatureSetID { get; set; }

        public bool IsActive { get; set; }
    }
}
