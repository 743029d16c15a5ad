using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A device prescription: the device, and the settings of each of its modes (the first holds "Mode").
    /// </summary>
    public class DeviceRxData : IRxSettings
    {
        /// <summary>The prescription's id; 0 when none is stored.</summary>
        public int ID { get; set; }

        public int PatientID { get; set; }
        public int InteractionID { get; set; }
        public Guid InteractionGuid { get; set; }
        public DateTime InteractionTime { get; set; }

        /// <summary>The device model of the device definitions.</summary>
        public string DeviceModel { get; set; }

        public string SerialNumber { get; set; }
        public PrescriptionTypes PrescriptionType { get; set; }

        /// <summary>The settings by name, one set per mode of the device.</summary>
        public List<Dictionary<string, Setting>> DeviceRxSettings { get; set; } = new List<Dictionary<string, Setting>>();

        /// <summary>True when the settings keep the ranges of the device definition.</summary>
        public bool IsValid { get; set; }

        /// <summary>The settings of all modes as the encoder reads them.</summary>
        IEnumerable<KeyValuePair<string, string>> IRxSettings.RxSettings
        {
            get
            {
                return DeviceRxSettings.SelectMany(mode => mode.Values)
                    .Select(s => new KeyValuePair<string, string>(s.Name, Convert.ToString(s.CurrentValue, CultureInfo.InvariantCulture)));
            }
        }
    }

    /// <summary>How a prescription came about.</summary>
    public enum PrescriptionTypes
    {
        Initial = 0,
        Change = 1,
        Trial = 2
    }
}
