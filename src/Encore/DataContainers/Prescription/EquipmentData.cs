using System;

namespace Encore.DataContainers.Prescription
{
    /// <summary>An item of a company's equipment lists.</summary>
    public class EquipmentData
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public EquipmentType EquipmentType { get; set; }
        public string ExternalId { get; set; }

        /// <summary>Devices: the model of the device definitions.</summary>
        public string Model { get; set; }

        /// <summary>The item's guid in the system that named it (resupply).</summary>
        public Guid EquipmentGuid { get; set; }

        /// <summary>Devices: the serial number of one device.</summary>
        public string SerialNumber { get; set; }
    }

    /// <summary>A therapy device as its downloads describe it: model, name, serial number and firmware.</summary>
    public class DeviceData : EquipmentData
    {
        public string DeviceFirmwareVersion { get; set; }
    }
}
