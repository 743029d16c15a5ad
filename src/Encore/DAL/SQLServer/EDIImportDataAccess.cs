using System;
using Compression;
using Dapper;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Types.DeviceData;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>Data access of what EDI brings into Encore beyond the entities the business objects store.</summary>
    public class EDIImportDataAccess : IEDIImportDataAccess
    {
        public EquipmentData GetEDIEquipmentByDescription(int companyID, EquipmentType equipmentType, string equipmentDescription)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QueryFirstOrDefault<EquipmentData>(
                    @"SELECT ListItemId AS ID, Name AS Description, ListType AS EquipmentType, ExternalId, Model FROM ListItem
                      WHERE CompanyId = @companyID AND ListType = @listType AND Name = @equipmentDescription COLLATE NOCASE AND IsDeleted = 0
                      ORDER BY ListItemId",
                    new { companyID, listType = (int)equipmentType, equipmentDescription });
            }
        }

        public Guid AddEntityGuid(EntityType entityType, int entityId)
        {
            Guid guid = Guid.NewGuid();
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("INSERT INTO EntityGuid (EntityType, EntityId, Guid) VALUES (@entityType, @entityId, @guid)",
                    new { entityType = (int)entityType, entityId, guid });
            }
            return guid;
        }

        public void SetPatientLink(int patientId, EntityType entityType, int entityId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("INSERT OR REPLACE INTO PatientLink (PatientId, EntityType, EntityId) VALUES (@patientId, @entityType, @entityId)",
                    new { patientId, entityType = (int)entityType, entityId });
            }
        }

        public void SetPrivateLabelDevice(int companyId, PrivateLabelDeviceDT device)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("INSERT OR REPLACE INTO PrivateLabelDevice (CompanyId, Name, Model) VALUES (@companyId, @Name, @Model)",
                    new { companyId, device.Name, device.Model });
            }
        }

        public bool SetAutoIQTrialStatus(int companyId, AutoIQTrialStatusDT status)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Execute(
                    @"UPDATE Patient SET AutoBiLevelTrial = @InTrial, AutoIQTrialStart = @TrialStart
                      WHERE PatientGuid = @PatientGuid AND CompanyId = @companyId",
                    new { companyId, status.InTrial, status.TrialStart, status.PatientGuid }) == 1;
            }
        }

        public bool SetDeviceStatus(int companyId, DeviceStatusDT status)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Execute(
                    @"INSERT OR REPLACE INTO DeviceStatus (PatientId, SerialNumber, Status, StatusDate)
                      SELECT PatientId, @SerialNumber, @Status, @StatusDate FROM Patient WHERE PatientGuid = @PatientGuid AND CompanyId = @companyId",
                    new { companyId, status.SerialNumber, status.Status, status.StatusDate, status.PatientGuid }) == 1;
            }
        }

        public void InsertEDIPatientCreationJob(int jobSetID, int companyId, string userName, byte[] data, CompressionTypes compression)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute(
                    @"INSERT INTO EDIPatientJob (JobSetId, CompanyId, UserName, Data, Compression, Created)
                      VALUES (@jobSetID, @companyId, @userName, @data, @compression, datetime('now'))",
                    new { jobSetID, companyId, userName, data, compression = (int)compression });
            }
        }
    }
}
