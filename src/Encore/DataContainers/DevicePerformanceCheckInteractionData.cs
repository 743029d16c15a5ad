using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

namespace Encore.DataContainers
{
    /// <summary>
    /// The performance-check codes a device reported, as one interaction of a patient.
    /// </summary>
    public class DevicePerformanceCheckInteractionData
    {
        public int InteractionID { get; set; }
        public int PatientID { get; set; }
        public int InteractionCompanyID { get; set; }
        public int CreatedByPersonID { get; set; }
        public DateTime InteractionTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public List<PerformanceCheckCodeRaw> PerformanceCodes { get; set; } = new List<PerformanceCheckCodeRaw>();
    }

    /// <summary>
    /// The codes a user typed in: those that read, and those that did not.
    /// </summary>
    public class DevicePerformanceCheckParseResults
    {
        public List<PerformanceCheckCodeRaw> Codes { get; set; } = new List<PerformanceCheckCodeRaw>();
        public List<string> InvalidCodes { get; set; } = new List<string>();
    }
}
