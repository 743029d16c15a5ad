using System;

namespace Encore.BL.TherapyData
{
    /// <summary>A download of a patient's therapy data: the interaction, its device and the sessions it holds.</summary>
    public class TherapyData
    {
        public int InteractionID { get; set; }
        public string InteractionType { get; set; }
        public DateTime InteractionTime { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }

        /// <summary>The start of its first and last session (UTC); MinValue for compliance figures without sessions.</summary>
        public DateTime FirstSession { get; set; }
        public DateTime LastSession { get; set; }
    }
}
