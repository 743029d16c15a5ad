namespace Encore.EDI.DataContainers.Import
{
    /// <summary>A patient mapping with its job.</summary>
    public class PatientEntityMapping
    {
        public int LegacyId { get; set; }
        public int PatientId { get; set; }
        public int JobId { get; set; }
        public EDIJobStatus Status { get; set; }
    }
}
