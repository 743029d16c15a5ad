using System.Linq;
using Encore.DataContainers.Prescription;

namespace Encore.BL
{
    /// <summary>
    /// The business object of a device's prescription screen: the object its presentation rules run against,
    /// so the rule text of the device definitions names its methods.
    /// </summary>
    public class DeviceDefinitionBO
    {
        /// <summary>
        /// Creates the business object of a prescription screen.
        /// </summary>
        public DeviceDefinitionBO(DeviceUIPrescriptionDefinition deviceDefinition)
        {
            DeviceDefinition = deviceDefinition;
        }

        /// <summary>The prescription screen the rules shape.</summary>
        public DeviceUIPrescriptionDefinition DeviceDefinition { get; private set; }

        /// <summary>Rule condition: true when the screen is for the mode attribute, e.g. C-Flex.</summary>
        public bool IsModeAttribute(string modeAttribute)
        {
            return string.Equals(DeviceDefinition.ModeAttribute, modeAttribute, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Rule action: shows or hides the settings of the name.</summary>
        public void SetVisible(string settingName, bool visible)
        {
            foreach (DeviceDisplaySetting setting in DeviceDefinition.DisplaySettingsGroups.Values
                .SelectMany(g => g.DisplaySettings).Where(s => s.Name == settingName))
            {
                setting.Visible = visible;
            }
        }
    }
}
