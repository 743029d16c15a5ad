namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient and a facility of it: its office, sleep lab or insurance provider.</summary>
    public class FacilityMapping
    {
        public int PatientId { get; set; }
        public int FacilityId { get; set; }
    }
}
