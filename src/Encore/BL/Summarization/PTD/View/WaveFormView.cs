using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DI;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.Summarization.PTD.View
{
    /// <summary>
    /// The waveforms behind a view's days, for their detail: read from an interaction or taken from a PTD. The days
    /// themselves say whether they hold flow or oximetry channels.
    /// </summary>
    public class WaveFormView
    {
        /// <summary>
        /// The days are not kept: each GetWaveforms overload alone sets Waveforms.
        /// </summary>
        public WaveFormView(List<SummarizedTherapyDay> days)
        {
        }

        public List<WaveformChannel> Waveforms { get; private set; } = new List<WaveformChannel>();

        /// <summary>A view over a date range draws no waveform detail: its days' flags stand.</summary>
        public void GetWaveforms()
        {
            // Empties the current list in place, so a caller holding it sees it empty. The other
            // overloads replace the list, so a held reference keeps the old waveforms.
            Waveforms.Clear();
        }

        public void GetWaveforms(int interactionID)
        {
            Waveforms = ((ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess")).GetWaveforms(interactionID).ToList();
        }

        /// <summary>The waveforms of the PTD, of its sessions and outside them.</summary>
        public void GetWaveforms(PatientTherapyDeviceData ptd)
        {
            // The PTD's own waveforms come first, then each session's waveforms in session order.
            Waveforms = ptd.Waveforms.Concat(ptd.Sessions.SelectMany(s => s.Waveforms)).ToList();
        }
    }
}
