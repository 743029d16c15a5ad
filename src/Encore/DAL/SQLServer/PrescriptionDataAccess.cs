/*
 * Reads and writes patients' device, mask, humidifier and accessory prescriptions as rows flagged
 * IsCurrent, so new prescriptions take over while older rows remain. Device settings are turned
 * into JSON by SettingsText and stored with their Checksum. GetDevicePrescription and IsCorrupted
 * recompute that checksum to catch text that no longer matches. RecordPrescriptionSent adds an
 * Interaction row and points the stored prescription at it, so the prescription must already have
 * been inserted. Humidifier and accessory prescriptions share EquipmentPrescription, read through
 * EquipmentSelect and written through InsertEquipment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Dapper;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of prescriptions. A device prescription's settings are stored as JSON (one object of
    /// setting names and values per mode) with the SHA-256 checksum of that text.
    /// </summary>
    public class PrescriptionDataAccess : IPrescriptionDataAccess, IAccessoryPrescriptionDataAccess
    {
        /// <summary>The checksum stored with a prescription's settings text.</summary>
        internal static string Checksum(string settingsText)
        {
            // SHA-256 of the UTF-8 bytes as 64 uppercase hex characters. Checksums are compared as
            // exact strings, so a stored value in another case counts as a mismatch.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(settingsText)));
        }

        /// <summary>The settings text stored for a prescription: per mode, setting name to value (invariant culture).</summary>
        private static string SettingsText(DeviceRxData prescription)
        {
            // Produces a JSON array with one object per mode. Values are turned into text with the
            // invariant culture, so 1.5 stays "1.5" and never "1,5", and a null value becomes an
            // empty string. Two settings with the same name in one mode make ToDictionary throw.
            return JsonSerializer.Serialize(prescription.DeviceRxSettings.Select(mode => mode.Values.ToDictionary(
                s => s.Name, s => Convert.ToString(s.CurrentValue, CultureInfo.InvariantCulture))));
        }

        public DeviceRxData GetDevicePrescription(int? patientId, int? interactionId, out bool corrupted)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // If both ids are given, either condition matches, and the newest matching row
                // comes first. The prescription's own Created time stands in when there is no
                // interaction.
                dynamic row = connection.QueryFirstOrDefault(
                    @"SELECT d.PrescriptionId, d.PatientId, d.InteractionId, i.InteractionGuid, COALESCE(i.InteractionTime, d.Created) AS InteractionTime, d.DeviceModel, d.SerialNumber,
                             d.PrescriptionType, d.Settings, d.Checksum
                      FROM DevicePrescription d LEFT JOIN Interaction i ON i.InteractionId = d.InteractionId
                      WHERE (@patientId IS NOT NULL AND d.PatientId = @patientId AND d.IsCurrent = 1)
                         OR (@interactionId IS NOT NULL AND d.InteractionId = @interactionId)
                      ORDER BY d.PrescriptionId DESC",
                    new { patientId, interactionId });
                // Corrupted means the stored text no longer hashes to the stored checksum. A
                // missing row is not counted as corrupted.
                corrupted = row != null && Checksum((string)row.Settings) != (string)row.Checksum;
                if (row == null)
                {
                    return null;
                }
                // Values come back as strings whatever type they had when saved, and a corrupted
                // prescription is still returned, with IsValid false.
                var values = JsonSerializer.Deserialize<List<Dictionary<string, string>>>((string)row.Settings);
                // Missing interaction data maps to 0, Guid.Empty and DateTime.MinValue rather than
                // null.
                return new DeviceRxData
                {
                    ID = (int)row.PrescriptionId,
                    PatientID = (int)row.PatientId,
                    InteractionID = row.InteractionId != null ? (int)row.InteractionId : 0,
                    InteractionGuid = row.InteractionGuid != null ? Guid.Parse((string)row.InteractionGuid) : Guid.Empty,
                    InteractionTime = row.InteractionTime != null ? DateTime.Parse((string)row.InteractionTime) : DateTime.MinValue,
                    DeviceModel = row.DeviceModel,
                    SerialNumber = row.SerialNumber,
                    PrescriptionType = (PrescriptionTypes)(int)row.PrescriptionType,
                    DeviceRxSettings = values.Select(mode => mode.ToDictionary(v => v.Key, v => new Setting { Name = v.Key, CurrentValue = v.Value })).ToList(),
                    IsValid = !corrupted
                };
            }
        }

        public int GetInteractionId(Guid interactionGuid)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Returns 0 when no interaction has the GUID, which is bound as text.
                return connection.ExecuteScalar<int>("SELECT InteractionId FROM Interaction WHERE InteractionGuid = @interactionGuid", new { interactionGuid });
            }
        }

        public bool IsCorrupted(DeviceRxData prescription)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Of the prescription's properties only ID is used as a parameter here.
                dynamic row = connection.QuerySingleOrDefault("SELECT Settings, Checksum FROM DevicePrescription WHERE PrescriptionId = @ID", prescription);
                // True when the row is gone, when the stored text fails its own checksum, or when
                // the in-memory settings differ from what was stored.
                return row == null || Checksum((string)row.Settings) != (string)row.Checksum || Checksum(SettingsText(prescription)) != (string)row.Checksum;
            }
        }

        public void InsertDevicePrescription(DeviceRxData prescription, bool asCurrent)
        {
            // Each save inserts a new row; the former row, whose id is held in formerId, is never
            // overwritten.
            string settings = SettingsText(prescription);
            int formerId = prescription.ID;
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The new row is current when asCurrent is set or when the row it replaces was
                // current, so editing the current prescription keeps it current. An InteractionID
                // of 0 is stored as NULL.
                prescription.ID = connection.ExecuteScalar<int>(
                    @"INSERT INTO DevicePrescription (PatientId, InteractionId, DeviceModel, SerialNumber, PrescriptionType, Settings, Checksum, IsCurrent, Created)
                      VALUES (@PatientID, NULLIF(@InteractionID, 0), @DeviceModel, @SerialNumber, @PrescriptionType, @settings, @checksum,
                              @asCurrent OR EXISTS (SELECT 1 FROM DevicePrescription WHERE PrescriptionId = @formerId AND IsCurrent = 1), datetime('now'))
                      RETURNING PrescriptionId",
                    new { prescription.PatientID, prescription.InteractionID, prescription.DeviceModel, prescription.SerialNumber,
                          PrescriptionType = (int)prescription.PrescriptionType, settings, checksum = Checksum(settings), asCurrent, formerId });
                // For example, if row 10 is current and is saved with asCurrent false, row 11
                // becomes current and row 10 is cleared. With asCurrent true, every other row of
                // the patient is cleared too. A new prescription (ID 0) clears nothing unless
                // asCurrent is set.
                connection.Execute("UPDATE DevicePrescription SET IsCurrent = 0 WHERE PrescriptionId <> @ID AND (PrescriptionId = @formerId OR (@asCurrent AND PatientId = @PatientID))",
                    new { prescription.ID, formerId, asCurrent, prescription.PatientID });
            }
        }

        public void RecordPrescriptionSent(DeviceRxData prescription, string interactionType)
        {
            // The UTC time is cut to whole seconds and parsed back, so the in-memory
            // InteractionTime equals the stored text.
            string time = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            prescription.InteractionGuid = Guid.NewGuid();
            prescription.InteractionTime = DateTime.Parse(time, CultureInfo.InvariantCulture);
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // UserName comes from the thread's principal and is null when there is none.
                prescription.InteractionID = connection.ExecuteScalar<int>(
                    @"INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime, UserName)
                      VALUES (@InteractionGuid, @PatientID, @interactionType, @time, @userName) RETURNING InteractionId",
                    new { prescription.InteractionGuid, prescription.PatientID, interactionType, time,
                          userName = System.Threading.Thread.CurrentPrincipal?.Identity.Name });
                // Links the already stored prescription row, found by ID, to the new interaction.
                connection.Execute("UPDATE DevicePrescription SET InteractionId = @InteractionID WHERE PrescriptionId = @ID", prescription);
            }
        }

        public MaskPrescriptionData GetCurrentMaskPrescription(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Gives the newest current mask, or null. MaskName is null when the list item is
                // missing.
                return connection.QueryFirstOrDefault<MaskPrescriptionData>(
                    @"SELECT m.PrescriptionId AS ID, m.PatientId AS PatientID, m.MaskId, l.Name AS MaskName, m.MaskSize
                      FROM MaskPrescription m LEFT JOIN ListItem l ON l.ListItemId = m.MaskId
                      WHERE m.PatientId = @patientId AND m.IsCurrent = 1 ORDER BY m.PrescriptionId DESC",
                    new { patientId });
            }
        }

        public void SaveMaskPrescription(MaskPrescriptionData prescription, string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Clears every current mask of the patient and records an interaction. The time is
                // InteractionTime, or now in UTC when unset, and a CreatedByPersonID of 0 becomes
                // NULL. The new row's IsCurrent is left to the column default, and its id comes
                // from the RETURNING of the last statement.
                prescription.ID = connection.ExecuteScalar<int>(
                    @"UPDATE MaskPrescription SET IsCurrent = 0 WHERE PatientId = @PatientID;
                      INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime, UserName, CreatedByPersonId)
                      VALUES (@guid, @PatientID, 'MaskPrescription', @time, @userName, NULLIF(@CreatedByPersonID, 0));
                      INSERT INTO MaskPrescription (PatientId, MaskId, MaskSize, Created) VALUES (@PatientID, @MaskId, @MaskSize, datetime('now')) RETURNING PrescriptionId",
                    new
                    {
                        prescription.PatientID, prescription.MaskId, prescription.MaskSize, prescription.CreatedByPersonID, userName, guid = Guid.NewGuid(),
                        time = prescription.InteractionTime == default(DateTime) ? DateTime.UtcNow : prescription.InteractionTime
                    });
            }
        }

        public HumidifierPrescriptionData GetCurrentHumidifierPrescription(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // {item} becomes Humidifier, giving HumidifierId and HumidifierName columns, and
                // the first row is the newest current one.
                return connection.QueryFirstOrDefault<HumidifierPrescriptionData>(EquipmentSelect.Replace("{item}", "Humidifier"),
                    new { patientId, listType = (int)ListTypes.HumidifierList });
            }
        }

        public void SaveHumidifierPrescription(HumidifierPrescriptionData prescription)
        {
            // A humidifier prescription always has quantity 1, and the new id is written back.
            prescription.ID = InsertEquipment(prescription.PatientID, ListTypes.HumidifierList, prescription.HumidifierId, 1);
        }

        public IList<AccessoryPrescriptionData> LoadByPatientID(int patientID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Returns every current accessory row, newest first.
                return connection.Query<AccessoryPrescriptionData>(EquipmentSelect.Replace("{item}", "Accessory"),
                    new { patientId = patientID, listType = (int)ListTypes.AccessoryList }).ToList();
            }
        }

        public void SaveAccessoryPrescription(AccessoryPrescriptionData prescription)
        {
            prescription.ID = InsertEquipment(prescription.PatientID, ListTypes.AccessoryList, prescription.AccessoryId, prescription.Quantity);
        }

        /// <summary>The patient's current prescriptions of a list (@patientId, @listType); {item} names the id and name columns.</summary>
        private const string EquipmentSelect =
            @"SELECT e.PrescriptionId AS ID, e.PatientId AS PatientID, e.ItemId AS {item}Id, l.Name AS {item}Name, e.Quantity
              FROM EquipmentPrescription e LEFT JOIN ListItem l ON l.ListItemId = e.ItemId
              WHERE e.PatientId = @patientId AND e.ListType = @listType AND e.IsCurrent = 1 ORDER BY e.PrescriptionId DESC";

        /// <summary>
        /// Stores a humidifier or accessory prescription as current: a patient has one current humidifier, and one
        /// current prescription per accessory.
        /// </summary>
        private static int InsertEquipment(int patientId, ListTypes listType, int itemId, int quantity)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // For humidifiers, all the patient's humidifier rows are cleared. For accessories,
                // only rows of the same item are. For example, accessory 7 then accessory 9 leaves
                // both current, and saving 7 again clears only the earlier 7. The new row's
                // IsCurrent is left to the column default.
                return connection.ExecuteScalar<int>(
                    @"UPDATE EquipmentPrescription SET IsCurrent = 0 WHERE PatientId = @patientId AND ListType = @listType
                          AND (@listType = @humidifiers OR ItemId = @itemId);
                      INSERT INTO EquipmentPrescription (PatientId, ListType, ItemId, Quantity, Created)
                      VALUES (@patientId, @listType, @itemId, @quantity, datetime('now')) RETURNING PrescriptionId",
                    new { patientId, listType = (int)listType, itemId, quantity, humidifiers = (int)ListTypes.HumidifierList });
            }
        }
    }
}
