// Stand-in for a therapy session container of the maker's therapy-data library (Zentevik.Obtedex), which no
// package registry serves: what one night's session of a device holds, written from Encore's callers.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// One therapy session of a device: when it started (UTC), how long the mask was worn and the blower ran,
    /// the pressures, the leak and the breathing events.
    /// </summary>
    public class TherapySession
    {
        public DateTime Start { get; set; }
        public int UsageMinutes { get; set; }
        public int BlowerMinutes { get; set; }
        public double AveragePressure { get; set; }
        public double Pressure90 { get; set; }
        public double AverageLeak { get; set; }
        public int ApneaCount { get; set; }
        public int HypopneaCount { get; set; }

        public List<WaveformChannel> Waveforms { get; set; } = new List<WaveformChannel>();
    }
}
