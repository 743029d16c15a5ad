namespace Encore.EDI.DataContainers.Import
{
    /// <summary>A patient mapped by a job of an EDI job set, with the job's status.</summary>
    public class PatientEntityMapping
    {
        public int LegacyId { get; set; }
        public int PatientId { get; set; }
        public int JobId { get; set; }
        public EDIJobStatus Status { get; set; }
    }
}
