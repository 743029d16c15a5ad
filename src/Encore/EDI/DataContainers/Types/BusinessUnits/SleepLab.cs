namespace Encore.EDI.DataContainers.Types.BusinessUnits
{
    /// <summary>A sleep lab of the company's list exchanged by EDI.</summary>
    public class SleepLab : EDIEntity
    {
        public string Name { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }
}
