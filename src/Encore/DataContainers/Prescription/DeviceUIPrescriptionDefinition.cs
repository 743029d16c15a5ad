using System.Collections.Generic;
using System.Workflow.Activities.Rules;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// The prescription screen of a device model in one circuit type, mode and mode attribute:
    /// its display setting groups and the rules that shape their presentation.
    /// </summary>
    public class DeviceUIPrescriptionDefinition
    {
        /// <summary>The mode attribute (comfort type) the screen is for, e.g. C-Flex.</summary>
        public string ModeAttribute { get; set; }

        /// <summary>The display setting groups, keyed by group name, in screen order.</summary>
        public Dictionary<string, DeviceDisplaySettingGroup> DisplaySettingsGroups { get; } = new Dictionary<string, DeviceDisplaySettingGroup>();

        /// <summary>
        /// Get-only and created empty: rules are added to this RuleSet, and it cannot be replaced.
        /// </summary>
        public RuleSet DevicePresentetionRules { get; } = new RuleSet();

        /// <summary>True when the prescription needs a device serial number.</summary>
        public bool SerialNumberRequired { get; set; }

        /// <summary>True when the company needs a serial number on every prescription.</summary>
        public bool SerialNumberAlwaysRequired { get; set; }

        /// <summary>True when the screen's prescription may be saved; the presentation rules and the user's access change it.</summary>
        public bool SaveAble { get; set; } = true;
    }
}
