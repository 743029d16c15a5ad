/*
 * Links a patient, by id, to one clinical assistant, by id.
 */
namespace Encore.EDI.DataContainers.EDIClient
{
    public class ClinicalAssistantMapping
    {
        public int PatientId { get; set; }
        public int ClinicalAssistantId { get; set; }
    }
}
