using System;

namespace Encore.EDI.DataContainers.Types.DeviceData
{
    /// <summary>Whether a patient's device runs an auto bi-level (AutoIQ) trial, and since when.</summary>
    public class AutoIQTrialStatusDT
    {
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public bool InTrial { get; set; }
        public DateTime? TrialStart { get; set; }
    }
}
