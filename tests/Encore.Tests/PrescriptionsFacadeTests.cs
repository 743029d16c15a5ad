/*
 * Integration tests that drive the static prescription facade against a live database through the
 * fixture's sign-in, patient and Sql helpers. Each test signs in first, usually adds a fresh
 * patient, builds or saves prescriptions with the small helpers below, then checks results, stored
 * rows and audit counts. Device, mask, humidifier and accessory prescriptions, serial-number
 * rules, device and mode lists, screen definitions, media encoding and writing, and patient
 * lookups are all covered. Some tests also change rows or settings directly with SQL to set up or
 * break state that the facade then has to react to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.Exception;
using Encore.MediaController.Common;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;
using static Encore.BL.Facades.PrescriptionsFacade;
using static Encore.Tests.DatabaseFixture;

namespace Encore.Tests
{
    /// <summary>
    /// xUnit does not run tests in the same named collection in parallel, so these tests do not
    /// overlap while signing in and writing to the shared database.
    /// </summary>
    [Collection("Database")]
    public class PrescriptionsFacadeTests
    {
        /// <summary>
        /// Builds an unsaved device prescription whose first settings dictionary is filled from
        /// "Name=Value" strings. For example, "CPAP Pressure=10.5" becomes key "CPAP Pressure" with
        /// CurrentValue "10.5".
        /// </summary>
        private static DeviceRxData Rx(int patientId, string model, string serial, params string[] settings)
        {
            DeviceRxData rx = new DeviceRxData { PatientID = patientId, DeviceModel = model, SerialNumber = serial };
            // Every setting string must contain '=', or p[1] is out of range. A name given twice
            // makes ToDictionary throw. Tests later read these values back through
            // DeviceRxSettings[0].
            rx.DeviceRxSettings.Add(settings.Select(s => s.Split('=')).ToDictionary(p => p[0], p => new Setting { Name = p[0], CurrentValue = p[1] }));
            return rx;
        }

        /// <summary>
        /// The first argument after the patient is the device model and the rest are settings. The
        /// serial is fixed at one that passes the serial check, and the save with third argument
        /// false must succeed before the prescription is returned.
        /// </summary>
        private static DeviceRxData SavedRx(int patientId, params string[] settings)
        {
            DeviceRxData rx = Rx(patientId, settings[0], "P1234567", settings.Skip(1).ToArray());
            ValidationResults results;
            bool resetModem, clearWarning;
            Assert.True(SavePrescription(rx, out results, false, out resetModem, out clearWarning));
            return rx;
        }

        /// <summary>
        /// Joins keys in their given order, for example "CPAP,BiLevelS", so asserts on it also
        /// check ordering.
        /// </summary>
        private static string Keys(IEnumerable<KeyValuePair<string, string>> pairs) => string.Join(",", pairs.Select(p => p.Key));

        /// <summary>
        /// Counts audit rows for the patient whose action is any of those given. The enum values
        /// are passed as ints because that is how the column is queried.
        /// </summary>
        private static int Audits(int patientId, params UserAction[] actions)
        {
            return Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE PatientId = @patientId AND UserAction IN @actions", new { patientId, actions = actions.Select(a => (int)a) });
        }

        [Fact]
        public void DevicePrescriptionIsValidatedSavedWithHistoryAndTracked()
        {
            SignInAsAdminOfNewCompany();
            int patientId = AddPatient().PatientID;
            DeviceRxData rx = Rx(patientId, "REMstarPro", "P1234567", "Mode=CPAP", "ModeAttribute=C-Flex", "CPAP Pressure=10.5", "Ramp Time=15");
            // A prescription with in-range values and a well-formed serial passes validation
            // before anything is saved.
            Assert.True(ValidatePrescription(rx).IsValid);

            // out of range, off its step, and a bad serial number
            DeviceRxData bad = Rx(patientId, "REMstarPro", "bad#1", "Mode=CPAP", "CPAP Pressure=25", "Ramp Time=7");
            ValidationResults results = ValidatePrescription(bad);
            // Results are keyed by setting name, with the serial-number error last. 25 is out of
            // range and 7 is off its step, which gives three entries in this order.
            Assert.Equal(new[] { "CPAP Pressure", "Ramp Time", "errSerialNumberInvalid" }, results.Select(r => r.Key));
            bool isValid, isCorrupted, resetModem, clearWarning;
            CheckPrescriptionValidity(bad, out isValid, out isCorrupted);
            // An invalid prescription is neither valid nor corrupted, and it is not deliverable
            // either.
            Assert.False(isValid || isCorrupted || PrescriptionVaildForDelivery(bad));
            // This overload without resetModem still refuses to save the invalid prescription.
            Assert.False(SavePrescription(bad, out results, false, out clearWarning));

            Assert.True(SavePrescription(rx, out results, false, out resetModem, out clearWarning));
            // A first save for the patient asks for neither a modem reset nor a warning clear.
            Assert.False(resetModem || clearWarning);
            // another device of another model replaces it; the first stays as history
            DeviceRxData next = Rx(patientId, "REMstarAuto", "P7654321", "Mode=AutoCPAP", "Minimum Pressure=5", "Maximum Pressure=15");
            Assert.True(SavePrescription(next, out results, true, out resetModem, out clearWarning));
            // Saving a different model and serial with third argument true sets both flags.
            Assert.True(resetModem && clearWarning);
            // Both rows stay in the table, so the earlier prescription remains available as
            // history.
            Assert.Equal(2, Sql<int>("SELECT COUNT(*) FROM DevicePrescription WHERE PatientId = @patientId", new { patientId }));

            DeviceRxData current = PatientManagementFacade.GetCurrentDevicePrescription(patientId);
            Assert.Equal("15", current.DeviceRxSettings[0]["Maximum Pressure"].CurrentValue);
            // The current prescription is the later one, and it can be delivered and pushed as
            // equipment.
            Assert.True(PrescriptionVaildForDelivery(current) && UpdateDeviceEquipment(current));
            // Three matching audit rows in total: two saves and one equipment update.
            Assert.Equal(3, Audits(patientId, UserAction.SaveDeviceRx, UserAction.SaveDeviceRxEdit, UserAction.UpdateDeviceEquipment));

            // sent outside Encore it is found by its interaction, its type changes, and tampering shows
            SendDeviceRxOutsideEncore(patientId);
            // GetCurrentDevicePrescription has overloads by patient id and by interaction guid.
            // The guid taken here is used to look up the same prescription again.
            Guid interaction = GetCurrentDevicePrescription(patientId).InteractionGuid;
            UpdatePrescriptionTpye(interaction, PrescriptionTypes.Trial);
            current = GetCurrentDevicePrescription(interaction);
            // Model and type are concatenated so that one assert checks both the interaction
            // lookup and the patient lookup after the type change.
            Assert.Equal("REMstarAuto" + PrescriptionTypes.Trial, current.DeviceModel + GetCurrentDevicePrescription(patientId).PrescriptionType);
            Assert.False(PatientHistoryFacade.IsDevicePrescriptionCorrupted(current.InteractionID));
            // Edits the stored Settings text directly, outside the facade, turning the Maximum
            // Pressure of 15 into 20. The corruption check must then report the row as tampered.
            Sql<int>("UPDATE DevicePrescription SET Settings = replace(Settings, '15', '20') WHERE InteractionId = @InteractionID", current);
            Assert.True(PatientHistoryFacade.IsDevicePrescriptionCorrupted(current.InteractionID));
            CheckPrescriptionValidity(current, out isValid, out isCorrupted);
            // A corrupted prescription is also reported as not valid.
            Assert.True(isCorrupted && !isValid);
        }

        [Fact]
        public void MaskHumidifierAndAccessoryPrescriptionsUseTheCompanyLists()
        {
            SignInAsAdmin();
            int patientId = AddPatient().PatientID;
            ValidationResults results;
            // The mask list is a list of pairs: First is the id, Second is the display name.
            int mask = GetAllMasks().First(m => m.Second == "Nasal mask").First;
            // Id -1 matches no mask, and PatientID -1 below matches no patient, so both fail
            // validation.
            Assert.False(ValidatePrescription(new MaskPrescriptionData { PatientID = patientId, MaskId = -1 }).IsValid);
            Assert.True(SavePrescription(new MaskPrescriptionData { PatientID = patientId, MaskId = mask, MaskSize = "M" }, out results, false));
            Assert.Equal("Nasal mask", PatientManagementFacade.GetCurrentMaskPrescription(patientId).MaskName);
            Assert.Equal("M", GetCurrentMaskPrescription(patientId).MaskSize);

            int humidifier = GetAllHumidifiers().First(h => h.Second == "Heated humidifier").First;
            Assert.False(ValidatePrescription(new HumidifierPrescriptionData { PatientID = -1, HumidifierId = humidifier }).IsValid);
            Assert.True(SavePrescription(new HumidifierPrescriptionData { PatientID = patientId, HumidifierId = humidifier }, out results, true));
            Assert.Equal("Heated humidifier", GetCurrentHumidifierPrescription(patientId).HumidifierName);

            IList<EncorePair<int, string>> accessories = GetAllAccessories();
            Func<string, int, AccessoryPrescriptionData> accessory = (name, quantity) => new AccessoryPrescriptionData
                { PatientID = patientId, AccessoryId = accessories.First(a => a.Second == name).First, Quantity = quantity };
            // Quantity 0 is rejected.
            Assert.False(ValidatePrescription(accessory("Tubing", 0)).IsValid);
            // Tubing is saved twice, with quantities 1 and then 3.
            foreach (AccessoryPrescriptionData data in new[] { accessory("Tubing", 1), accessory("Filters", 2), accessory("Tubing", 3) })
            {
                Assert.True(SavePrescription(data, out results));
            }
            // Only the last Tubing quantity remains current, so a later save of the same accessory
            // replaces the earlier one. Sorting makes the comparison independent of return order.
            Assert.Equal(new[] { "Filters 2", "Tubing 3" },
                GetCurrentAccessoryPrescriptions(patientId).Select(a => a.AccessoryName + " " + a.Quantity).OrderBy(a => a));
            // Five rows: one mask save, one humidifier save with third argument true, and three
            // accessory saves.
            Assert.Equal(5, Audits(patientId, UserAction.SaveMaskRx, UserAction.SaveHumidifierRxEdit, UserAction.SaveAccessoryRx));
        }

        [Fact]
        public void SerialNumbersAreCheckedByKindAndProductSupportIsRefused()
        {
            SignInAsAdmin();
            Assert.True(IsValidSerialNumber("P1234567", null));
            Assert.False(IsValidSerialNumber("p-12", null));
            // The kind argument changes the rule: the same serial that passes with null fails as
            // "QSeries", which takes its own format.
            Assert.False(IsValidSerialNumber("P1234567", "QSeries"));
            Assert.True(IsValidQSeriesSerialNumber("Q0123456789"));

            // From here on the session belongs to the support user, and every facade call below is
            // expected to throw SecurityException.
            Assert.Equal(Encore.DataContainers.Security.AuthenticationResult.Successful, SecurityFacade.Authenticate(SupportName, SupportPassword));
            Assert.Throws<SecurityException>(() => IsValidSerialNumber("P1234567", null));
            Assert.Throws<SecurityException>(() => GetCurrentDevicePrescription(1));
            Assert.Throws<SecurityException>(() => GetAllMasks());
            Assert.Throws<SecurityException>(() => GetDeviceUIRXDefinition("CPAP", "REMstarPro", "None", "Single"));
        }

        [Fact]
        public void DeviceFactsComeFromDownloadsListsDefinitionsAndStoredSettings()
        {
            SignInAsAdmin();
            int patientId = AddPatient().PatientID;
            Assert.True(DeviceSupportedInCurrentCompanyCountry("REMstarPro"));
            Assert.False(DeviceSupportedInCurrentCompanyCountry("Unknown"));

            int deviceId, id;
            bool deleted, enabled;
            deviceId = GetDeviceDBIDFromDeviceCode("REMstarPro");
            GetDeviceInfo("REMstarPro", out id, out deleted, out enabled);
            // The code lookup and the info lookup must agree on the id, and the device must be
            // neither deleted nor disabled.
            Assert.True(deviceId > 0 && id == deviceId && !deleted && enabled);
            Assert.Equal(DeviceMediaClass.CompactFlash, GetDeviceMediaClassByDeviceID(deviceId));
            // Transport lists differ by device; BiPAPAuto also accepts USB.
            Assert.Equal(new[] { MCTransportTypes.CF, MCTransportTypes.Internet }, GetValidTransportMedia("REMstarPro"));
            Assert.Equal(new[] { MCTransportTypes.CF, MCTransportTypes.USB, MCTransportTypes.Internet }, GetValidMediaForDevice("BiPAPAuto"));

            DeviceRxData rx = SavedRx(patientId, "BiPAPAuto", "Mode=BiLevelS", "ModeAttribute=Bi-Flex", "IPAP=14", "EPAP=8");
            string mode, attribute;
            // Mode, attribute and device model are read back through the saved prescription's
            // database id.
            GetModeAndModeAttributeFromDBID(rx.ID, out mode, out attribute);
            Assert.Equal(new[] { "BiLevelS", "Bi-Flex", "BiPAPAuto" }, new[] { mode, attribute, GetDeviceFromDBID(rx.ID) });
        }

        [Fact]
        public void ModesAndChoicesFollowTheDefinitionsAndTheTrial()
        {
            SignInAsAdmin();
            int patientId = AddPatient().PatientID;
            Assert.Equal("CPAP,BiLevelS", Keys(GetTherapyModes("BiLevel")));
            // Without a trial flag, the patient overload gives the same modes as the device-type
            // overload.
            Assert.Equal("CPAP,BiLevelS", Keys(GetTherapyModes("BiLevel", patientId)));
            // Setting ForceBiLevelTrial directly on the patient adds both trial modes to that
            // patient's list.
            Sql<int>("UPDATE Patient SET ForceBiLevelTrial = 1 WHERE PatientId = @patientId", new { patientId });
            Assert.Equal("CPAP,BiLevelS,BiLevelTrial,AutoBiLevelTrial", Keys(GetTherapyModes("BiLevel", patientId)));
            // without a trial the current prescription's trial mode stays on offer
            int other = AddPatient().PatientID;
            SavedRx(other, "BiPAPAuto", "Mode=AutoBiLevelTrial", "Maximum IPAP=20", "Minimum EPAP=5", "Trial Days=14");
            // The other patient has no flag but a saved AutoBiLevelTrial prescription, so only
            // that trial mode is added.
            Assert.Equal("CPAP,BiLevelS,AutoBiLevelTrial", Keys(GetTherapyModes("BiLevel", other)));

            CultureInfo german = new CultureInfo("de-DE");
            Assert.Equal("CPAP,BiLevelS,BiLevelTrial,AutoBiLevelTrial", Keys(GetTherapyModesForDevice("BiPAPAuto")));
            // Giving the "Heated" circuit type narrows BiPAPAuto's modes to the two non-trial
            // ones.
            Assert.Equal("CPAP,BiLevelS", Keys(GetTherapyModesForDevice("BiPAPAuto", "Heated")));
            // Passing a culture localizes the display value. Index 1 is the second mode of
            // REMstarAuto.
            Assert.Equal("Auto-CPAP", GetTherapyModesForDevice("REMstarAuto", german)[1].Value);
            Assert.Equal("None,Bi-Flex", Keys(GetSupportedModeAttributes("BiLevelS", "BiPAPAuto")));
            Assert.Equal("Single,Heated", Keys(GetSupportedCircuitTypes("BiPAPAuto")));
            Assert.Equal("REMstarPro,REMstarAuto", Keys(GetSupportedDevice("CPAP", "CPAP", false, true)));
        }

        [Fact]
        public void PrescriptionScreenRunsItsRulesAndTheCompanySerialNumberRule()
        {
            int companyId = SignInAsAdminOfNewCompany();
            int patientId = AddPatient().PatientID;
            // Builds a fresh initial screen definition for each attribute and picks the single
            // Flex Level setting in the Comfort group.
            Func<string, DeviceDisplaySetting> flexLevel = attribute => GetInitialDeviceUIRxDefinition("CPAP", "REMstarPro", attribute, "Single", patientId)
                .DisplaySettingsGroups["Comfort"].DisplaySettings.Single(s => s.Name == "Flex Level");
            Assert.False(flexLevel("None").Visible || flexLevel("None").Changed);
            Assert.True(flexLevel("C-Flex").Visible);
            // Before the company setting is inserted, the screen carries exactly one presentation
            // rule.
            Assert.Single(GetDeviceUIPresentationRules("CPAP", "REMstarPro", "None", "Single").Rules);

            // the company asks for serial numbers: a rule allows saving only with a valid one
            Sql<int>("INSERT INTO EntitySetting (Level, EntityId, SettingId, Value) VALUES (1, @companyId, 2, 'True')", new { companyId });
            Assert.Equal(2, GetDeviceUIPresentationRules("CPAP", "REMstarPro", "None", "Single").Rules.Count);
            DeviceRxData rx = Rx(patientId, "REMstarPro", "bad#", "Mode=CPAP", "CPAP Pressure=12");
            // Rebuilds the screen from rx on each call, so the serial change further down is
            // picked up. The bool is the editing flag.
            Func<bool, DeviceUIPrescriptionDefinition> screenOf = editing =>
                UpdateDeviceDefWithData(rx, GetDeviceUIRXDefinition("CPAP", "REMstarPro", "None", "Single"), 0, editing);
            DeviceUIPrescriptionDefinition screen = screenOf(true);
            Assert.True(screen.SerialNumberRequired && screen.SerialNumberAlwaysRequired && !screen.SaveAble);
            // Stored text "12" appears on the screen as the decimal 12.
            Assert.Equal(12m, screen.DisplaySettingsGroups["Pressure"].DisplaySettings[0].CurrentValue);
            DeviceDisplaySetting flex = screen.DisplaySettingsGroups["Comfort"].DisplaySettings.Single(s => s.Name == "Flex Level");
            // With attribute None, Flex Level is marked changed but stays hidden.
            Assert.True(flex.Changed && !flex.Visible);
            rx.SerialNumber = "P1234567";
            // With a valid serial the screen can be saved only when editing is true.
            Assert.True(screenOf(true).SaveAble && !screenOf(false).SaveAble);
        }

        [Fact]
        public void PrescriptionIsEncodedAndWrittenToTheReadersMedia()
        {
            SignInAsAdmin();
            int patientId = AddPatient().PatientID;
            DeviceRxData rx = SavedRx(patientId, "REMstarPro", "Mode=CPAP", "CPAP Pressure=10.5");
            // Encoded settings carry their bytes in CurrentValue, so they are decoded as UTF-8
            // text for comparison.
            Func<Setting, string> text = s => Encoding.UTF8.GetString((byte[])s.CurrentValue);
            // The encoding order is device, serial, transport and keep flag, followed by the
            // prescription's own settings, each ending in a newline.
            Assert.Equal(new[] { "Device=REMstarPro\n", "SerialNumber=P1234567\n", "Transport=CF\n", "KeepOnMedia=True\n", "Mode=CPAP\n", "CPAP Pressure=10.5\n" },
                GetEncodedDeviceRxSettings(patientId, MCTransportTypes.CF, true).Select(text));
            // Index 3 is the keep flag, which follows the last argument, here false.
            Assert.Equal("KeepOnMedia=False\n", text(GetEncodedDeviceRxSettings(rx, MCTransportTypes.USB, false)[3]));

            // A uniquely named temp folder, with Reader1 as its only reader subfolder, serves as
            // the media root named by ENCORE_MEDIA.
            string media = Path.Combine(Path.GetTempPath(), "encore-media-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(media, "Reader1"));
            Environment.SetEnvironmentVariable("ENCORE_MEDIA", media);
            // Reader2 has no folder under the root, so the send reports NoMedia.
            Assert.Equal(MediaControllerStatus.NoMedia,
                SendPrescriptionToMedia(rx, new MediaDescriptor { TransportMedia = MCTransportTypes.USB, ReaderName = "Reader2" }, false));
            Assert.Equal(MediaControllerStatus.Succeeded,
                SendPrescriptionToMedia(rx, new MediaDescriptor { TransportMedia = MCTransportTypes.CF, ReaderName = "Reader1" }, true));
            // A successful send writes prescription.rx in the reader's folder.
            Assert.Contains("CPAP Pressure=10.5\n", File.ReadAllText(Path.Combine(media, "Reader1", "prescription.rx")));
            Assert.Equal(1, Audits(patientId, UserAction.SendRxToCompactFlash));
            // The prescription's interaction is looked up by its guid and is expected to be marked
            // as sent.
            Assert.Equal("PrescriptionSent", Sql<string>("SELECT InteractionType FROM Interaction WHERE InteractionGuid = @InteractionGuid", rx));
        }

        [Fact]
        public void PatientFactsTimeZoneOrdersAndLinks()
        {
            int companyId = SignInAsAdminOfNewCompany();
            Encore.DataContainers.People.Patient patient = AddPatient();
            int patientId = patient.PatientID;
            Sql<int>("UPDATE Patient SET TimeZoneOffset = -5 WHERE PatientId = @patientId", new { patientId });
            Assert.Equal(-5, PatientTimeZoneOffset(patientId).TimeZoneOffset);
            // An offset of -5 hours turns 12:00 UTC into 07:00 local time on the same day.
            Assert.Equal(new DateTime(2026, 1, 1, 7, 0, 0), ConvertToLocalTime(new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc), -5));
            Assert.Equal(patient.PatientGuid, GetPatientGuidFromId(patientId));
            Assert.Equal("Pat " + patient.LastName, GetPatientNameByGuid(patient.PatientGuid));

            Assert.False(SystemHasHL7Enabled() || IsPatientLinkedtoSleepMapper(patientId));
            Assert.Null(GetActiveOrder(patientId));
            // Turns HL7 on for the company, adds one active and one inactive order, and links the
            // patient.
            Sql<int>(@"INSERT INTO HL7Settings (CompanyId, HL7Enabled) VALUES (@companyId, 1);
                       INSERT INTO HL7Order (PatientId, PlacerOrderNumber, OrderDate, IsActive) VALUES (@patientId, 'A1', '2026-01-01', 1), (@patientId, 'A2', '2026-02-01', 0);
                       INSERT INTO SleepMapperLink (PatientId, Linked) VALUES (@patientId, datetime('now'))", new { companyId, patientId });
            Assert.True(SystemHasHL7Enabled() && IsPatientLinkedtoSleepMapper(patientId));
            // Only the order whose IsActive is 1 counts as the active one.
            Assert.Equal("A1", GetActiveOrder(patientId).PlacerOrderNumber);
        }
    }
}
