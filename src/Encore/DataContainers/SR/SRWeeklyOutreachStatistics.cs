using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// How many contacts of a week (its Monday) ended in a status.
    /// </summary>
    public class SRWeeklyOutreachStatistics
    {
        public DateTime WeekStart { get; set; }
        public SROutreachStatus Status { get; set; }
        public int Count { get; set; }
    }
}
