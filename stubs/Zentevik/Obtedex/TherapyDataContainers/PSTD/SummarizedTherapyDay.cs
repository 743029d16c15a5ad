// Stand-in for the therapy-day container of the maker's therapy-data library (Zentevik.Obtedex), which no
// package registry serves: one day of a patient's summarized therapy, written from Encore's callers.
using System;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// One therapy day: usage and blower hours, the usage-weighted pressures and leak, the AHI over the usage,
    /// and whether waveforms and oximetry were recorded.
    /// </summary>
    public class SummarizedTherapyDay
    {
        public DateTime Date { get; set; }
        public double UsageHours { get; set; }
        public double BlowerHours { get; set; }
        public double AveragePressure { get; set; }
        public double Pressure90 { get; set; }
        public double AverageLeak { get; set; }
        public double AHI { get; set; }
        public int SessionCount { get; set; }
        public bool HasWaveform { get; set; }
        public bool HasOximetry { get; set; }
        public string SerialNumber { get; set; }
    }
}
