/*
 * Holds one device prescription in memory, loaded by patient, interaction or interaction guid or
 * set directly, with a flag telling whether its stored settings were found corrupted. Every load
 * and every set runs the validation rules and writes the outcome into the data's IsValid, which
 * SendToMedia checks before writing. Saving stores a valid prescription as a new, undelivered one
 * and reports whether the serial number or device model changed. Sending encodes the header and
 * every mode setting to bytes, writes them to a medium and records a successful delivery.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.BL.DeviceDefinition.Parser;
using Encore.BL.Interface.Prescription;
using Encore.BL.Prescription;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Encore.MediaController.Common;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace Encore.BL.TherapyData
{
    public class DeviceRxBO : IDeviceRxBO
    {
        /// <summary>The file a prescription is written to on a medium.</summary>
        private const string PrescriptionFileName = "prescription.rx";

        private readonly IPrescriptionDataAccess _prescriptionDataAccess = (IPrescriptionDataAccess)DIContext.GetObject("PrescriptionDataAccess");
        private DeviceRxData _data = new DeviceRxData();
        /// <summary>
        /// Set by each load or set and cleared by a successful Save; SendToMedia writes nothing
        /// while it is true.
        /// </summary>
        private bool _corrupted;

        public DeviceRxData Data
        {
            get { return _data; }
            // Only a stored prescription (ID above zero) is checked for corruption, so a new one
            // is never marked corrupted.
            set { Accept(value, value.ID > 0 && _prescriptionDataAccess.IsCorrupted(value)); }
        }

        /// <summary>
        /// The broken rules: a patient of the company, a mode of the device definitions for each set of settings,
        /// each setting a value of its range and step, and a serial number of the default form when one is given.
        /// </summary>
        public ValidationResults ValidationResults
        {
            get
            {
                // Every other broken rule is added to the patient's results, so one read reports
                // all errors at once.
                ValidationResults results = PrescriptionRules.ValidatePatient(Data.PatientID);
                // With no set of settings there is no mode to look up, which is reported as an
                // unknown mode.
                if (Data.DeviceRxSettings.Count == 0)
                {
                    results.AddResult(new ValidationResult("errDeviceModeUnknown", Data.DeviceModel, "Mode", null, null));
                }
                foreach (Dictionary<string, Setting> mode in Data.DeviceRxSettings)
                {
                    DeviceUIPrescriptionDefinition definition;
                    try
                    {
                        // The definition is chosen by the model and the mode's circuit type, mode
                        // and mode attribute; a missing one is passed as null.
                        definition = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), Data.DeviceModel,
                            Value(mode, "CircuitType"), Value(mode, "Mode"), Value(mode, "ModeAttribute"));
                    }
                    catch (ArgumentException)
                    {
                        // An unknown combination is reported once for that mode, and its range
                        // checks are skipped as there is no definition to check against.
                        results.AddResult(new ValidationResult("errDeviceModeUnknown", Data.DeviceModel, "Mode", null, null));
                        continue;
                    }
                    foreach (DeviceDisplaySetting range in definition.DisplaySettingsGroups.Values.SelectMany(g => g.DisplaySettings))
                    {
                        decimal value;
                        // Only settings present in the mode are checked, and a value that does not
                        // parse as an invariant decimal fails too. With minimum 4, maximum 20 and
                        // increment 0.5, the value 5.5 passes since 1.5 % 0.5 is 0, while 5.3
                        // fails since 1.3 % 0.5 is 0.3.
                        if (mode.ContainsKey(range.Name) && (!decimal.TryParse(Value(mode, range.Name), NumberStyles.Number, CultureInfo.InvariantCulture, out value)
                            || value < range.Minimum || value > range.Maximum || (value - range.Minimum) % range.Increment != 0))
                        {
                            results.AddResult(new ValidationResult("errSettingOutOfRange", mode[range.Name].CurrentValue, range.Name, null, null));
                        }
                    }
                }
                if (!string.IsNullOrEmpty(Data.SerialNumber))
                {
                    results.AddAllResults(((ISerialNumberValidator)DIContext.GetObject("SerialNumberValidator")).Validate(Data.SerialNumber));
                }
                return results;
            }
        }

        /// <summary>
        /// Invariant text keeps decimal points parsing the same in every culture; null when the
        /// mode lacks the setting.
        /// </summary>
        private static string Value(Dictionary<string, Setting> mode, string name)
        {
            Setting setting;
            return mode.TryGetValue(name, out setting) ? Convert.ToString(setting.CurrentValue, CultureInfo.InvariantCulture) : null;
        }

        private void Accept(DeviceRxData data, bool corrupted)
        {
            _data = data;
            _corrupted = corrupted;
            // _data must be set first because the validation reads Data; a corrupted prescription
            // is invalid whatever its rules say.
            data.IsValid = !corrupted && ValidationResults.IsValid;
        }

        public void LoadByPatientID(int patientID)
        {
            bool corrupted;
            // With no stored prescription a blank one for the patient is accepted, so Data is
            // never null after a load.
            Accept(_prescriptionDataAccess.GetDevicePrescription(patientID, null, out corrupted) ?? new DeviceRxData { PatientID = patientID }, corrupted);
        }

        public void LoadByInteractionID(int interactionID)
        {
            bool corrupted;
            Accept(_prescriptionDataAccess.GetDevicePrescription(null, interactionID, out corrupted) ?? new DeviceRxData { InteractionID = interactionID }, corrupted);
        }

        public void LoadByInteractionGuid(Guid interactionGuid)
        {
            // The guid is turned into the interaction id, and that interaction is loaded.
            LoadByInteractionID(_prescriptionDataAccess.GetInteractionId(interactionGuid));
        }

        /// <summary>True when a prescription is loaded whose settings no longer match the checksum stored with them.</summary>
        public bool CheckIfCorrupted()
        {
            return _corrupted;
        }

        public ValidationResults Save(out bool resetModem, out bool clearTherapyDataWarning)
        {
            ValidationResults results = ValidationResults;
            bool corrupted;
            // The stored prescription is read before the insert so it can be compared with its
            // replacement; it is read only when the rules hold.
            DeviceRxData current = results.IsValid ? _prescriptionDataAccess.GetDevicePrescription(Data.PatientID, null, out corrupted) : null;
            // A changed serial number asks for a modem reset and a changed model for clearing the
            // therapy data warning; with no stored prescription, or when the rules fail, both stay
            // false.
            resetModem = current != null && current.SerialNumber != Data.SerialNumber;
            clearTherapyDataWarning = current != null && current.DeviceModel != Data.DeviceModel;
            if (results.IsValid)
            {
                // a new prescription is not delivered yet
                Data.InteractionID = 0;
                Data.InteractionGuid = Guid.Empty;
                _prescriptionDataAccess.InsertDevicePrescription(Data, true);
                _corrupted = false;
                // Having just passed the rules and been stored, the in-memory prescription is
                // taken as uncorrupted and valid.
                Data.IsValid = true;
            }
            return results;
        }

        public void InsertPrescriptionHistory()
        {
            // Only a prescription that has been stored is written again to the history.
            if (Data.ID > 0)
            {
                _prescriptionDataAccess.InsertDevicePrescription(Data, false);
            }
        }

        public IList<MCTransportTypes> GetValidTransportMedia(string device)
        {
            return ((IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess")).GetValidMediaForDevice(device);
        }

        public List<Setting> GetEncodedSettings(bool keepPrescriptionOnMediaAfterDelivery, MCTransportTypes transportMedia)
        {
            // The four header settings come first and the settings of every mode follow, so the
            // bytes on the medium keep this order.
            List<Setting> settings = new List<Setting>
            {
                new Setting { Name = "Device", CurrentValue = Data.DeviceModel },
                new Setting { Name = "SerialNumber", CurrentValue = Data.SerialNumber },
                new Setting { Name = "Transport", CurrentValue = transportMedia },
                new Setting { Name = "KeepOnMedia", CurrentValue = keepPrescriptionOnMediaAfterDelivery }
            };
            settings.AddRange(Data.DeviceRxSettings.SelectMany(mode => mode.Values));
            // Each value is replaced by its encoding for its name; SendToMedia casts every encoded
            // value to a byte array.
            return settings.Select(s => new Setting { Name = s.Name, CurrentValue = DataEncodeDecode.EncodeRxSetting(s.Name, s.CurrentValue) }).ToList();
        }

        public MediaControllerStatus SendToMedia(MediaDescriptor mediaDescriptor, bool keepPrescriptionOnMediaAfterDelivery)
        {
            // Writing needs a saved prescription that is neither corrupted nor invalid; otherwise
            // Failed is returned and nothing is written.
            if (Data.ID == 0 || _corrupted || !Data.IsValid)
            {
                return MediaControllerStatus.Failed;
            }
            byte[] content = GetEncodedSettings(keepPrescriptionOnMediaAfterDelivery, mediaDescriptor.TransportMedia)
                .SelectMany(s => (byte[])s.CurrentValue).ToArray();
            // Only a successful write is recorded as sent; any other status is returned without a
            // record.
            MediaControllerStatus status = MediaReaders.Write(mediaDescriptor, PrescriptionFileName, content);
            if (status == MediaControllerStatus.Succeeded)
            {
                _prescriptionDataAccess.RecordPrescriptionSent(Data, "PrescriptionSent");
            }
            return status;
        }

        public void SendRxOutsideEncore()
        {
            if (Data.ID > 0)
            {
                _prescriptionDataAccess.RecordPrescriptionSent(Data, "PrescriptionSentOutsideEncore");
            }
        }
    }
}
