namespace Encore.DataContainers.Insurance
{
    /// <summary>
    /// An insurance provider of a company's patients.
    /// </summary>
    public class InsurancePlan
    {
        /// <summary>The provider's id; -1 until it is stored.</summary>
        public int ProviderId { get; set; } = -1;

        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
        public string ExternalId { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
