// Stand-in for a waveform container of the maker's therapy-data library (Zentevik.Obtedex), which no package
// registry serves: a periodic channel (flow, pressure, SpO2 ...) of a device, written from Encore's callers.
using System;

namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// A periodic channel of a device: its name, when its first sample was taken (UTC), the seconds between
    /// samples and the samples.
    /// </summary>
    public class WaveformChannel
    {
        /// <summary>The channel name that marks oximetry.</summary>
        public const string OximetryChannel = "SpO2";

        public string Name { get; set; }
        public DateTime Start { get; set; }
        public double IntervalSeconds { get; set; }
        public double[] Values { get; set; } = new double[0];
    }
}
