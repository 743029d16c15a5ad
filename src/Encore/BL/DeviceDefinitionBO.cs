using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Workflow.Activities.Rules;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Utilities;

namespace Encore.BL
{
    /// <summary>
    /// The business object of a device's prescription screen: the object its presentation rules run against,
    /// so the rule text of the device definitions names its methods.
    /// </summary>
    public class DeviceDefinitionBO
    {
        /// <summary>
        /// Creates the business object of a prescription screen for a device serial number and patient.
        /// </summary>
        public DeviceDefinitionBO(DeviceUIPrescriptionDefinition deviceDefinition, string serialNumber = null, int patientID = 0)
        {
            DeviceDefinition = deviceDefinition;
            SerialNumber = serialNumber;
            PatientID = patientID;
        }

        /// <summary>
        /// Creates the business object of a screen showing one set of a prescription's settings (rank 0 its first mode);
        /// settings the prescription lacks show their defaults.
        /// </summary>
        public DeviceDefinitionBO(DeviceRxData data, DeviceUIPrescriptionDefinition deviceDefinition, int rank, bool readOnly)
            : this(deviceDefinition, data.SerialNumber, data.PatientID)
        {
            // A rank at or past the number of setting sets gives an empty dictionary, so every
            // setting shows its default.
            Dictionary<string, Setting> values = rank < data.DeviceRxSettings.Count ? data.DeviceRxSettings[rank] : new Dictionary<string, Setting>();
            foreach (DeviceDisplaySetting setting in DeviceDefinition.DisplaySettingsGroups.Values.SelectMany(g => g.DisplaySettings))
            {
                Setting value;
                decimal number;
                // The stored value is turned into invariant text and parsed back, so 12.5 and
                // "12.5" both give 12.5. A missing setting, or one whose text is not a number,
                // takes DefaultValue.
                setting.CurrentValue = values.TryGetValue(setting.Name, out value) && decimal.TryParse(Convert.ToString(value.CurrentValue, CultureInfo.InvariantCulture),
                    NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? number : setting.DefaultValue;
            }
        }

        /// <summary>The prescription screen the rules shape.</summary>
        public DeviceUIPrescriptionDefinition DeviceDefinition { get; private set; }

        public string SerialNumber { get; set; }

        public int PatientID { get; set; }

        /// <summary>Runs the presentation rules, higher priority first; a screen that is not being edited cannot be saved.</summary>
        public void RunPresentationRules(bool editing)
        {
            // ToList fixes the order before any action runs. OrderByDescending is stable, so rules
            // of equal priority keep their order in the rule set.
            foreach (Rule rule in DeviceDefinition.DevicePresentetionRules.Rules.OrderByDescending(r => r.Priority).ToList())
            {
                // Each rule runs either its Then or its Else actions, never both, with this object
                // as the rule's subject.
                foreach (RuleAction action in rule.Condition.Test(this) ? rule.ThenActions : rule.ElseActions)
                {
                    action.Statement(this);
                }
            }
            // The &= can only clear SaveAble. When editing is false the screen cannot be saved
            // whatever the rules set; when it is true the rules' choice stands.
            DeviceDefinition.SaveAble &= editing;
        }

        /// <summary>Makes the screen read-only when the user's access level to the patient does not reach editing.</summary>
        public void ProcessSecurity(AccessLevelTypes userAccessLevel)
        {
            // This depends on the order of the enum's values: every level below Edit makes the
            // screen read-only. Higher levels leave SaveAble as the rules left it.
            if (userAccessLevel < AccessLevelTypes.Edit)
            {
                DeviceDefinition.SaveAble = false;
            }
        }

        /// <summary>The firmware of the patient's last downloaded device of the model as a number; 0 when there is none.</summary>
        public decimal GetPatientDownloadFirmware(string deviceCode)
        {
            string firmware = ((ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess")).GetPatientDeviceFirmware(deviceCode, PatientID);
            decimal value;
            // Only the characters Utility.IsNumeric accepts and dots are kept, so "v1.23b" becomes
            // 1.23. Text that still fails to parse, such as "1.2.3", leaves the value at 0.
            decimal.TryParse(new string(firmware.Where(c => Utility.IsNumeric(c) || c == '.').ToArray()), NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>Rule condition: true when the screen is for the mode attribute, e.g. C-Flex.</summary>
        public bool IsModeAttribute(string modeAttribute)
        {
            // The comparison is ordinal and ignores case, so "c-flex" matches "C-Flex".
            return string.Equals(DeviceDefinition.ModeAttribute, modeAttribute, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Rule condition: true when the serial number has the default form.</summary>
        public bool GetIsSerialNumberValid()
        {
            return ((ISerialNumberValidator)DIContext.GetObject("SerialNumberValidator")).Validate(SerialNumber).IsValid;
        }

        /// <summary>Rule action: allows or refuses saving the prescription.</summary>
        public void SetSaveAble(bool saveAble)
        {
            DeviceDefinition.SaveAble = saveAble;
        }

        /// <summary>Rule action: asks for a serial number or not.</summary>
        public void SetSerialNumber(bool required)
        {
            DeviceDefinition.SerialNumberRequired = required;
        }

        /// <summary>Rule action: shows or hides the settings of the name, marking those it changes.</summary>
        public void SetVisible(string settingName, bool visible)
        {
            // This finds every setting of exactly that name in every group, with case counting; a
            // name with no setting does nothing.
            foreach (DeviceDisplaySetting setting in DeviceDefinition.DisplaySettingsGroups.Values
                .SelectMany(g => g.DisplaySettings).Where(s => s.Name == settingName))
            {
                // The |= keeps a mark once it is set. Only a real change of visibility marks a
                // setting, and a repeat call does not unmark it.
                setting.Changed |= setting.Visible != visible;
                setting.Visible = visible;
            }
        }
    }
}
