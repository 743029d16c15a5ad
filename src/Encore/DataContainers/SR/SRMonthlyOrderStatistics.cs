using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// How many orders of a month (its first day) are in a status.
    /// </summary>
    public class SRMonthlyOrderStatistics
    {
        public DateTime Month { get; set; }
        public SROrderStatus Status { get; set; }
        public int Count { get; set; }
    }
}
