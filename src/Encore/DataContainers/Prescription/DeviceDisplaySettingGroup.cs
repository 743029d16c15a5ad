using System.Collections.Generic;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A group of settings shown together on a device's prescription screen, e.g. Pressure.
    /// </summary>
    public class DeviceDisplaySettingGroup
    {
        public string Name { get; set; }

        /// <summary>The group's settings in screen order.</summary>
        public List<DeviceDisplaySetting> DisplaySettings { get; } = new List<DeviceDisplaySetting>();
    }
}
