namespace Encore.EDI.DataContainers.Types.Insurance
{
    /// <summary>An insurance provider of the company's list exchanged by EDI.</summary>
    public class InsuranceProvider : EDIEntity
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
    }
}
