namespace Encore.EDI.DataContainers.Import
{
    /// <summary>The states of an EDI job set; Created and InProgress are active.</summary>
    public enum EDIJobSetStatus
    {
        /// <summary>
        /// Created is 0, so a default EDIJobSetStatus is Created.
        /// </summary>
        Created = 0,
        InProgress = 1,
        Complete = 2,
        Cancelled = 3
    }

    /// <summary>The form of a job set's compliance files.</summary>
    public enum EDIDataSourceType
    {
        /// <summary>
        /// Starts at 1, so a default (0) value names no source type.
        /// </summary>
        SmartCard = 1,
        XML = 2
    }
}
