using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Dapper;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers.Prescription;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of prescriptions. A device prescription's settings are stored as JSON (one object of
    /// setting names and values per mode) with the SHA-256 checksum of that text.
    /// </summary>
    public class PrescriptionDataAccess : IPrescriptionDataAccess
    {
        /// <summary>The checksum stored with a prescription's settings text.</summary>
        internal static string Checksum(string settingsText)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(settingsText)));
        }

        public DeviceRxData GetDevicePrescription(int? patientId, int? interactionId, out bool corrupted)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                dynamic row = connection.QueryFirstOrDefault(
                    @"SELECT d.PrescriptionId, d.PatientId, d.InteractionId, i.InteractionGuid, i.InteractionTime, d.DeviceModel, d.SerialNumber,
                             d.PrescriptionType, d.Settings, d.Checksum
                      FROM DevicePrescription d LEFT JOIN Interaction i ON i.InteractionId = d.InteractionId
                      WHERE (@patientId IS NOT NULL AND d.PatientId = @patientId AND d.IsCurrent = 1)
                         OR (@interactionId IS NOT NULL AND d.InteractionId = @interactionId)
                      ORDER BY d.PrescriptionId DESC",
                    new { patientId, interactionId });
                corrupted = row != null && Checksum((string)row.Settings) != (string)row.Checksum;
                if (row == null)
                {
                    return null;
                }
                var values = JsonSerializer.Deserialize<List<Dictionary<string, string>>>((string)row.Settings);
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

        public MaskPrescriptionData GetCurrentMaskPrescription(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QueryFirstOrDefault<MaskPrescriptionData>(
                    @"SELECT m.PrescriptionId AS ID, m.PatientId AS PatientID, m.MaskId, l.Name AS MaskName, m.MaskSize, m.Created
                      FROM MaskPrescription m LEFT JOIN ListItem l ON l.ListItemId = m.MaskId
                      WHERE m.PatientId = @patientId AND m.IsCurrent = 1 ORDER BY m.PrescriptionId DESC",
                    new { patientId });
            }
        }
    }
}
