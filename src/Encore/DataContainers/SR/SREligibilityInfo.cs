using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// Whether a patient is eligible for resupply, until when, and the reason when not.
    /// </summary>
    public class SREligibilityInfo
    {
        public int PatientID { get; set; }
        public bool IsEligible { get; set; }
        public DateTime? EligibleUntil { get; set; }
        public string Reason { get; set; }
    }
}
