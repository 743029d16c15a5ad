namespace Encore.DataContainers.PatientRecalculation
{
    /// <summary>
    /// A patient queued for its summarized therapy data to be rebuilt.
    /// </summary>
    public class RecalculationItem
    {
        public long QueueId { get; set; }
        public int PatientId { get; set; }
        public RecalculationTypes RecalculationType { get; set; }
    }

    /// <summary>What a recalculation rebuilds: the daily summaries, or those and the compliance figures.</summary>
    public enum RecalculationTypes
    {
        Summaries = 0,
        SummariesAndCompliance = 1
    }

    /// <summary>The outcome of a recalculation.</summary>
    public enum RecalculationErrorStatus
    {
        Success = 0,
        PatientNotFound = 1
    }
}
