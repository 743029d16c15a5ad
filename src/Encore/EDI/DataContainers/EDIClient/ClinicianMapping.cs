/*
 * Links a patient, by id, to one clinician, by id.
 */
namespace Encore.EDI.DataContainers.EDIClient
{
    public class ClinicianMapping
    {
        public int PatientId { get; set; }
        public int ClinicianId { get; set; }
    }
}
