namespace Encore.DataContainers
{
    /// <summary>
    /// What the last therapy-data download told of a device: its model, firmware and auto trial.
    /// </summary>
    public class DeviceStatusDataContainer
    {
        public string SerialNumber { get; set; }

        /// <summary>The device model of the device definitions.</summary>
        public string DeviceCode { get; set; }

        public string DeviceFirmwareVersion { get; set; }

        /// <summary>True while the device runs an auto bi-level trial.</summary>
        public bool AutoTrialActive { get; set; }
    }
}
