using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// Compliance figures a patient reads off the device over the phone, with the checksum the device shows:
    /// (DaysInPeriod * 7 + DaysUsed * 3 + DaysOver4Hours) modulo 100.
    /// </summary>
    public class PhoneInComplianceInteractionData
    {
        public int InteractionID { get; set; }
        public int PatientID { get; set; }
        public DateTime InteractionTime { get; set; }
        public DateTime TherapyStartDate { get; set; }
        public int DaysInPeriod { get; set; }
        public int DaysUsed { get; set; }
        public int DaysOver4Hours { get; set; }
        /// <summary>
        /// Example: 30 days in the period, 25 used, 20 over 4 hours gives 210 + 75 + 20 = 305, so
        /// the checksum is 5.
        /// </summary>
        public int Checksum { get; set; }
    }

    /// <summary>
    /// Usage minutes per day since a start date, sent by a device over the verification information channel (PVIC),
    /// with the check code the device computes: the sum of the minutes modulo 1000.
    /// </summary>
    public class ComplianceVICInteractionData
    {
        public int InteractionID { get; set; }
        public int PatientID { get; set; }
        public DateTime InteractionTime { get; set; }
        public DateTime StartDateFromDevice { get; set; }
        /// <summary>
        /// Starts empty rather than null; with no days the sum, and so the check code, is 0.
        /// </summary>
        public int[] DailyUsageMinutes { get; set; } = new int[0];
        /// <summary>
        /// Example: minutes 300, 420 and 400 sum to 1120, so the check code is 120.
        /// </summary>
        public int Checkcode { get; set; }
    }

    /// <summary>The last 90 days of a device's VIC data: the period they cover.</summary>
    public class ComplianceVIC90InteractionData
    {
        public DateTime InteractionTime { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public enum Best30in90ReturnCode
    {
        Success = 0,
        InsufficientData = 1,
        NoData = 2
    }
}
