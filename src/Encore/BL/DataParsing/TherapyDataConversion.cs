using System.Linq;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Turns parsed downloads into the therapy data Encore stores.
    /// </summary>
    public static class TherapyDataConversion
    {
        /// <summary>The download's device, sessions and waveforms, the waveforms placed in their sessions.</summary>
        public static DownloadInfo ConvertIDeviceDataFormatToTherapyDeviceData(IDeviceDataFormat data)
        {
            PatientTherapyDeviceData ptd = new PatientTherapyDeviceData
            {
                SerialNumber = data.SerialNumber,
                ModelNumber = data.ModelNumber,
                FirmwareVersion = data.FirmwareVersion,
                Sessions = data.Sessions.OrderBy(s => s.Start).ToList(),
                Waveforms = data.Waveforms.ToList()
            };
            IntegrateWaveformDataIntoPTDSessions(ptd);
            return new DownloadInfo { TherapyData = ptd };
        }

        /// <summary>
        /// Moves each waveform into the session during which it started (the session's blower time);
        /// waveforms outside every session stay with the download.
        /// </summary>
        public static void IntegrateWaveformDataIntoPTDSessions(PatientTherapyDeviceData ptd)
        {
            foreach (WaveformChannel waveform in ptd.Waveforms.ToList())
            {
                TherapySession session = ptd.Sessions.FirstOrDefault(s => waveform.Start >= s.Start && waveform.Start < s.Start.AddMinutes(s.BlowerMinutes));
                if (session != null)
                {
                    session.Waveforms.Add(waveform);
                    ptd.Waveforms.Remove(waveform);
                }
            }
        }
    }
}
