// Stand-in for the patient therapy device data (PTD) container of the maker's therapy-data library
// (Zentevik.Obtedex), which no package registry serves: one download of a device, written from Encore's callers.
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// The therapy data of one download: the device and its sessions; waveforms not yet placed in a session.
    /// </summary>
    public class PatientTherapyDeviceData
    {
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public List<TherapySession> Sessions { get; set; } = new List<TherapySession>();
        public List<WaveformChannel> Waveforms { get; set; } = new List<WaveformChannel>();
    }
}
