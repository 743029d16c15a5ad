/*
 * Answers questions about therapy devices by joining two sources: the device definitions from
 * DeviceDefinitionUtilities (models, modes, countries, transport types, names) and the SQLite
 * tables. The tables hold the company device list (ListItem), stored prescriptions
 * (DevicePrescription) and downloaded interactions with their device properties and sessions.
 * Queries on the device list are scoped to the current user's company, read through
 * CurrentCompanyId. Each public call opens its own connection. Several calls share private
 * helpers: StoredSettings reads prescription JSON, Device reads the latest matching interaction,
 * and PatientDevice reads one column of a patient's latest download of a model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Dapper;
using Encore.BL.DeviceDefinition.Parser;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of therapy devices: the companies' device lists read with the device definitions, the stored
    /// prescription settings, and the devices seen in therapy-data downloads.
    /// </summary>
    public class DeviceDataAccess : IDeviceDataAccess, IDeviceSupportDataAccess, ITherapyDeviceDataAccess
    {
        private static int CurrentCompanyId
        {
            // Read on every use from the security layer, so each query is scoped to the company of
            // whichever user is current at the time of the call.
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID; }
        }

        /// <summary>
        /// The models of the company's device list that the device definitions name for the mode, category and dual mode.
        /// </summary>
        public IList<string> GetSupportedDevice(string modeID, string deviceCategory, bool deviceSupportsDualMode, bool sortByUserDefinedOrder)
        {
            // The device definitions give the candidate models. The query then keeps only those
            // that are active, not deleted and on the company's device list. Dapper expands IN
            // @models into one parameter per model.
            List<string> models = DeviceDefinitionUtilities.GetModelsSupportingMode(modeID, deviceCategory, deviceSupportsDualMode);
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The ORDER BY column is picked from two fixed names: ListItemId keeps the order
                // in which items were added, and Name sorts alphabetically.
                return connection.Query<string>(
                    @"SELECT Model FROM ListItem
                      WHERE CompanyId = @companyId AND ListType = @listType AND IsActive = 1 AND IsDeleted = 0 AND Model IN @models
                      ORDER BY " + (sortByUserDefinedOrder ? "ListItemId" : "Name"),
                    new { companyId = CurrentCompanyId, listType = (int)ListTypes.DeviceList, models }).ToList();
            }
        }

        #region Device support

        public string GetDeviceDescriptionByUnitModel(string unitModel)
        {
            Dictionary<string, string> names = DeviceDefinitionUtilities.GetTranslations(CultureInfo.InvariantCulture);
            // A model matches when it equals the unit model or lists it among its unit model
            // numbers. The first match in dictionary order wins, and no match gives null.
            string model = names.Keys.FirstOrDefault(m => m == unitModel || DeviceDefinitionUtilities.GetUnitModelNumbers(m).Contains(unitModel));
            return model != null ? names[model] : null;
        }

        public bool GetDeviceSupportedInCompanyCountry(string deviceCode, int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // ExecuteScalar<int> gives 0 when the company has no row, and that 0 is then
                // compared with the device's country entries.
                int country = connection.ExecuteScalar<int>("SELECT Country FROM Company WHERE CompanyId = @companyId", new { companyId });
                return DeviceDefinitionUtilities.GetCountryInformation(deviceCode).Any(p => p.Country == country);
            }
        }

        public void GetModeAndModeAttributeFromDBID(int DBID, out string mode, out string modeAttribute)
        {
            // Only the first entry of the stored per-mode list is read. A missing prescription or
            // an empty list gives an empty dictionary, and then TryGetValue sets both outputs to
            // null.
            Dictionary<string, string> settings = StoredSettings(DBID).FirstOrDefault() ?? new Dictionary<string, string>();
            settings.TryGetValue("Mode", out mode);
            settings.TryGetValue("ModeAttribute", out modeAttribute);
        }

        public string GetDeviceFromDBID(int DBID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<string>("SELECT DeviceModel FROM DevicePrescription WHERE PrescriptionId = @DBID", new { DBID });
            }
        }

        /// <summary>The settings per mode stored for a prescription; none when there is no such prescription.</summary>
        private static List<Dictionary<string, string>> StoredSettings(int prescriptionId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                string text = connection.ExecuteScalar<string>("SELECT Settings FROM DevicePrescription WHERE PrescriptionId = @prescriptionId", new { prescriptionId });
                // The Settings column holds a JSON array of objects whose values are strings, and
                // a prescription with no row gives an empty list.
                return text == null ? new List<Dictionary<string, string>>() : JsonSerializer.Deserialize<List<Dictionary<string, string>>>(text);
            }
        }

        public int GetDeviceDBIDFromDeviceCode(string device)
        {
            int deviceID;
            bool deleted, enabled;
            // Only the ID is kept, and it is 0 when the company's device list has no row for the
            // code.
            GetDeviceEnabledInformation(device, out deviceID, out deleted, out enabled);
            return deviceID;
        }

        public void GetDeviceEnabledInformation(string deviceCode, out int deviceID, out bool deleted, out bool enabled)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Sorting by IsDeleted puts rows that are not deleted first, and then the lowest
                // ID wins. For example, with rows (7, deleted) and (9, not deleted), row 9 is
                // chosen.
                dynamic row = connection.QueryFirstOrDefault(
                    "SELECT ListItemId, IsDeleted, IsActive FROM ListItem WHERE CompanyId = @companyId AND ListType = @listType AND Model = @deviceCode ORDER BY IsDeleted, ListItemId",
                    new { companyId = CurrentCompanyId, listType = (int)ListTypes.DeviceList, deviceCode });
                // With no row the outputs are 0, false and false. The flags are read as integers,
                // so any nonzero value counts as true.
                deviceID = row != null ? (int)row.ListItemId : 0;
                deleted = row != null && row.IsDeleted != 0;
                enabled = row != null && row.IsActive != 0;
            }
        }

        public IList<string> GetTherapyModes(string deviceCategory)
        {
            return DeviceDefinitionUtilities.GetCategoryModes(deviceCategory);
        }

        public IList<MCTransportTypes> GetValidMediaForDevice(string deviceID)
        {
            // Only transport names that match a member of MCTransportTypes exactly are kept and
            // parsed. Any other name from the definitions is dropped.
            return DeviceDefinitionUtilities.GetSupportedTransportTypes(deviceID)
                .Where(t => Enum.IsDefined(typeof(MCTransportTypes), t)).Select(Enum.Parse<MCTransportTypes>).ToList();
        }

        public DeviceMediaClass GetDeviceMediaClassByDeviceID(int deviceID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                string model = connection.ExecuteScalar<string>("SELECT Model FROM ListItem WHERE ListItemId = @deviceID", new { deviceID });
                // The compact-flash class is chosen only when the model's transport types include
                // "CF". Every other model gets None.
                return DeviceDefinitionUtilities.GetSupportedTransportTypes(model).Contains("CF") ? DeviceMediaClass.CompactFlash : DeviceMediaClass.None;
            }
        }

        #endregion

        #region Therapy devices

        public DeviceStatusDataContainer GetDeviceStatusBySerialNumber(string serialNumber)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Reads the most recent interaction for the serial number, or null when there is
                // none. In SQLite, Value = '1' evaluates to 1 or 0, so AutoTrialActive is 1 or 0,
                // or NULL when the device has no such property row.
                return connection.QuerySingleOrDefault<DeviceStatusDataContainer>(
                    @"SELECT SerialNumber, ModelNumber AS DeviceCode, FirmwareVersion AS DeviceFirmwareVersion,
                             (SELECT Value = '1' FROM DeviceProperty p WHERE p.SerialNumber = i.SerialNumber AND p.PatientId = i.PatientId AND Name = 'AutoTrialActive') AS AutoTrialActive
                      FROM Interaction i WHERE SerialNumber = @serialNumber ORDER BY InteractionId DESC LIMIT 1", new { serialNumber });
            }
        }

        public IDictionary<string, bool> GetDeviceCapableFlagsForPatient(string deviceCode, int patientID)
        {
            // The column text is a correlated subquery that uses the alias i, which PatientDevice
            // gives to the Interaction table. It reads the Capabilities property of that device
            // and patient.
            string capabilities = PatientDevice(
                "(SELECT Value FROM DeviceProperty p WHERE p.SerialNumber = i.SerialNumber AND p.PatientId = i.PatientId AND Name = 'Capabilities')", deviceCode, patientID) ?? string.Empty;
            // A comma-separated list such as "A, B" becomes the keys "A" and "B", each mapped to
            // true. Empty text gives an empty dictionary, and a name listed twice makes
            // ToDictionary throw.
            return capabilities.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToDictionary(c => c.Trim(), c => true);
        }

        public string GetPatientDeviceFirmware(string deviceCode, int patientID)
        {
            return PatientDevice("FirmwareVersion", deviceCode, patientID) ?? string.Empty;
        }

        public DeviceData GetDeviceModel(int interactionID)
        {
            return Device("WHERE i.InteractionId = @interactionID", new { interactionID });
        }

        public DeviceData GetLastDeviceModel(int patientID, DateTime startTime, DateTime endTime)
        {
            // Only interactions of the patient that have a therapy session starting within
            // [startTime, endTime) count, and Device picks the latest of them.
            return Device(@"WHERE i.PatientId = @patientID AND EXISTS (SELECT 1 FROM TherapySession s WHERE s.InteractionId = i.InteractionId
                              AND s.Start >= @startTime AND s.Start < @endTime)", new { patientID, startTime, endTime });
        }

        /// <summary>The device of the latest interaction of the condition, named as the patient's company's device list names its model.</summary>
        private static DeviceData Device(string condition, object parameters)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The device-list type is put into the SQL text as its integer value. The model
                // number itself is the fallback description when the patient's company has no list
                // item for it.
                return connection.QueryFirstOrDefault<DeviceData>(
                    @"SELECT i.ModelNumber AS Model, COALESCE((SELECT Name FROM ListItem WHERE ListType = " + (int)ListTypes.DeviceList + @" AND Model = i.ModelNumber
                                       AND CompanyId = (SELECT CompanyId FROM Patient WHERE PatientId = i.PatientId) LIMIT 1), i.ModelNumber) AS Description,
                             i.SerialNumber, i.FirmwareVersion AS DeviceFirmwareVersion
                      FROM Interaction i " + condition + " ORDER BY i.InteractionTime DESC, i.InteractionId DESC", parameters) ?? new DeviceData();
            }
        }

        /// <summary>A column of the patient's last downloaded device of the model.</summary>
        private static string PatientDevice(string column, string deviceCode, int patientID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The column is put directly into the SQL text, and the rest is bound as
                // parameters. The newest interaction by ID is used, and null comes back when the
                // patient has none for the model.
                return connection.ExecuteScalar<string>("SELECT " + column + " FROM Interaction i WHERE ModelNumber = @deviceCode AND PatientId = @patientID ORDER BY InteractionId DESC LIMIT 1",
                    new { deviceCode, patientID });
            }
        }

        #endregion
    }
}
