namespace Encore.DataContainers.BusinessUnits
{
    /// <summary>
    /// A company as a product-support search lists it.
    /// </summary>
    public class CompanySearchView
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShipToCompanyID { get; set; }
        public string SoldToCompanyID { get; set; }
        public bool IsActive { get; set; }
    }
}
