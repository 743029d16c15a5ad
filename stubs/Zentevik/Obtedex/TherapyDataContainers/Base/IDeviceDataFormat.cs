// Stand-in for the parsed-download interface of the maker's therapy-data library (Zentevik.Obtedex), which no
// package registry serves: what the parser makes of a download, written from Encore's callers.
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// A parsed download: the device, its sessions and waveforms, and the errors met while parsing
    /// (an error that starts with "FATAL" means nothing could be read).
    /// </summary>
    public interface IDeviceDataFormat
    {
        string SerialNumber { get; }
        string ModelNumber { get; }
        string FirmwareVersion { get; }
        IList<TherapySession> Sessions { get; }
        IList<WaveformChannel> Waveforms { get; }
        IList<string> Errors { get; }
    }
}
