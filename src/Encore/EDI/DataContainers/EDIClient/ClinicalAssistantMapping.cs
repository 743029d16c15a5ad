namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient and its clinical assistant.</summary>
    public class ClinicalAssistantMapping
    {
        public int PatientId { get; set; }
        public int ClinicalAssistantId { get; set; }
    }
}
