namespace Encore.EDI.DataContainers
{
    /// <summary>The steps of an EDI entity job.</summary>
    public enum EDIJobStatus
    {
        Queued = 0,
        InProgress = 1,
        PatientImported = 2,
        ComplianceQueued = 3,
        Complete = 4,
        Failed = 5
    }
}
