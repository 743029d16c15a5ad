namespace Encore.DataContainers.BusinessUnits
{
    /// <summary>
    /// An office (facility) with its address and logo, as the older screens and reports read it.
    /// </summary>
    public class Office
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public string FacilityName { get; set; }
        public OfficeTypes Type { get; set; }
        public AddressDC OfficeAddress { get; set; }
        public byte[] FacilityLogo { get; set; }

        /// <summary>The time zone of the office; for a patient's office, the one the patient record holds.</summary>
        public EncoreTimeZone TimeZone { get; set; }
    }
}
