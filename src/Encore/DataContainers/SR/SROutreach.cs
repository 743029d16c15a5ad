using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A contact with a patient about resupply, as it is recorded; an empty guid records a new one.
    /// </summary>
    public class SROutreach
    {
        public Guid PatientOutreachGUID { get; set; }
        public int PatientID { get; set; }
        public SROutreachStatus Status { get; set; }
        public DateTime OutreachDate { get; set; }
        public string Notes { get; set; }

        /// <summary>The patient's answers to the Medicare survey; null when it was not asked.</summary>
        public SRMedicareSurveyResponse MedicareSurvey { get; set; }
    }
}
