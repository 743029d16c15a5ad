using System;

namespace Encore.EDI.DataContainers.Types.DeviceData
{
    /// <summary>The last known status of a patient's device, by serial number.</summary>
    public class DeviceStatusDT
    {
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public string SerialNumber { get; set; }
        public string Status { get; set; }
        public DateTime StatusDate { get; set; }
    }
}
