namespace Encore.EDI.DataContainers.Types.BusinessUnits
{
    /// <summary>An office (a DME office) exchanged by EDI.</summary>
    public class Office : EDIEntity
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
    }
}
