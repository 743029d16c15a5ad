namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// One setting of a device's prescription screen and the range of values it takes.
    /// </summary>
    public class DeviceDisplaySetting
    {
        /// <summary>The setting's name, e.g. CPAP Pressure.</summary>
        public string Name { get; set; }

        /// <summary>The unit of its values, e.g. cmH2O; empty when it has none.</summary>
        public string Units { get; set; }

        /// <summary>
        /// Minimum, Maximum and Increment are plain values; the class itself does not keep
        /// CurrentValue within them.
        /// </summary>
        public decimal Minimum { get; set; }

        public decimal Maximum { get; set; }

        /// <summary>
        /// Example: minimum 4, maximum 20 and increment 0.5 allow 33 values. Decimal holds steps
        /// like 0.1 exactly.
        /// </summary>
        public decimal Increment { get; set; }

        /// <summary>The value a new prescription starts with.</summary>
        public decimal DefaultValue { get; set; }

        /// <summary>True when the screen shows the setting; the presentation rules change it.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>The prescription's value of the setting.</summary>
        public decimal CurrentValue { get; set; }

        /// <summary>True when the presentation rules changed how the setting is shown.</summary>
        public bool Changed { get; set; }
    }
}
