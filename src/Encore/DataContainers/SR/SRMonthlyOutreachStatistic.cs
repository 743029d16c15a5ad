using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// How many contacts of a month (its first day) ended in a status.
    /// </summary>
    public class SRMonthlyOutreachStatistic
    {
        public DateTime Month { get; set; }
        public SROutreachStatus Status { get; set; }
        public int Count { get; set; }
    }
}
