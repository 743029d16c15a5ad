namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient and its clinician.</summary>
    public class ClinicianMapping
    {
        public int PatientId { get; set; }
        public int ClinicianId { get; set; }
    }
}
