using System;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.DataContainers
{
    /// <summary>
    /// A download ready to be stored: whose it is, how it came and its therapy data.
    /// </summary>
    public class DownloadInfo
    {
        public int PatientID { get; set; }
        public TransportTypes TransportType { get; set; }
        public DateTime InteractionTime { get; set; } = DateTime.UtcNow;
        public string ModemEncoreID { get; set; }
        public PatientTherapyDeviceData TherapyData { get; set; } = new PatientTherapyDeviceData();
    }
}
