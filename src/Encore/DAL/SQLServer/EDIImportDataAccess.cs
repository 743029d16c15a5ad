/*
 * Records what an EDI import needs beyond the main business entities in the SQLite database
 * through Dapper: equipment lookups, entity GUIDs and patient links, device and trial status,
 * entity mappings, the job pipeline and upload slots. Each method gets its connection from
 * EncoreDatabase.Open and disposes it at the end, so calls made inside a thread's DAL transaction
 * all share that transaction's connection. Jobs move through numeric statuses. TakeEDIPatientJobs
 * claims queued jobs (0 to 1). InsertEDIComplianceImportJob moves a job to 3.
 * RecoverStalledEDIJobs resets jobs that have stalled. ProcessCompletedJobSets closes a set
 * (status 2) once all its jobs are in status 4 or 5. Upload reservations give each client one time
 * slot, queued after the latest slot end, and count the bytes used in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Compression;
using Dapper;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.DeviceData;
using Microsoft.Data.Sqlite;
using RI.Encore.Web.Containers.ScheduleMgmt;

namespace Encore.DAL.SQLServer
{
    /// <summary>Data access of what EDI brings into Encore beyond the entities the business objects store.</summary>
    public class EDIImportDataAccess : IEDIImportDataAccess
    {
        /// <summary>
        /// Matches the name case-insensitively (NOCASE folds ASCII letters only) among non-deleted
        /// items of the list. Returns the lowest ListItemId when there are duplicates, or null when
        /// nothing matches.
        /// </summary>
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

        /// <summary>
        /// The GUID is made here, not by the database, and is returned to the caller. Each call
        /// inserts a new row, even for an entity that already has one.
        /// </summary>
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
                // INSERT OR REPLACE swaps out any existing row that clashes with a uniqueness rule
                // of PatientLink, so repeating a call does not raise an error.
                connection.Execute("INSERT OR REPLACE INTO PatientLink (PatientId, EntityType, EntityId) VALUES (@patientId, @entityType, @entityId)",
                    new { patientId, entityType = (int)entityType, entityId });
            }
        }

        public void SetPrivateLabelDevice(int companyId, PrivateLabelDeviceDT device)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Same replace-on-clash behaviour as SetPatientLink, keyed by whatever uniqueness
                // rule PrivateLabelDevice has.
                connection.Execute("INSERT OR REPLACE INTO PrivateLabelDevice (CompanyId, Name, Model) VALUES (@companyId, @Name, @Model)",
                    new { companyId, device.Name, device.Model });
            }
        }

        public bool SetAutoIQTrialStatus(int companyId, AutoIQTrialStatusDT status)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // True only when exactly one patient of this company has the GUID. An unknown GUID
                // or one from another company changes nothing and returns false.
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
                // The patient id comes from the SELECT. With no matching patient in the company
                // nothing is inserted and false is returned. A row replaced on conflict still
                // counts as one change, so replacing also returns true.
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
                // Data is kept as given, and the compression kind is stored as its int value so
                // the taker can unpack it. Status is left to the column default.
                connection.Execute(
                    @"INSERT INTO EDIPatientJob (JobSetId, CompanyId, UserName, Data, Compression, Created)
                      VALUES (@jobSetID, @companyId, @userName, @data, @compression, datetime('now'))",
                    new { jobSetID, companyId, userName, data, compression = (int)compression });
            }
        }

        /// <summary>
        /// UTC time text with milliseconds, in the same format as the slot times written below, so
        /// comparing the text gives the same order as comparing the times.
        /// </summary>
        private const string Now = "strftime('%Y-%m-%d %H:%M:%f', 'now')";
        /// <summary>
        /// Selects the client's slot that has not yet ended. It is appended to other SQL, which is
        /// why it starts with a space.
        /// </summary>
        private const string ClientSlot = " WHERE CompanyId = @companyId AND ClientId = @clientId AND SlotEnd > " + Now;

        public void AddEDIJobSet(int companyId, string userName, EDIJobSet jobSet)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // RETURNING hands back the new id, which is written into jobSet.JobSetId. The
                // caller's object is how the id gets out.
                jobSet.JobSetId = connection.ExecuteScalar<int>(
                    @"INSERT INTO EDIJobSet (CompanyId, MachineId, IsMapping, DataSourceType, UserName)
                      VALUES (@companyId, @MachineId, @IsMapping, @DataSourceType, @userName) RETURNING JobSetId",
                    new { companyId, userName, jobSet.MachineId, jobSet.IsMapping, jobSet.DataSourceType });
            }
        }

        public List<EDIJobSet> GetActiveEDIJobSets(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Status below 2 means the set is still open, since 2 is what
                // ProcessCompletedJobSets writes. The sets come oldest first.
                return connection.Query<EDIJobSet>("SELECT * FROM EDIJobSet WHERE CompanyId = @companyId AND Status < 2 ORDER BY JobSetId", new { companyId }).ToList();
            }
        }

        public EDIJobSet GetEDIJobSet(int jobSetId, int companyId, string machineId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A set is found if it belongs to the company or was created by the machine.
                // Otherwise the result is null.
                return connection.QueryFirstOrDefault<EDIJobSet>("SELECT * FROM EDIJobSet WHERE JobSetId = @jobSetId AND (CompanyId = @companyId OR MachineId = @machineId)",
                    new { jobSetId, companyId, machineId });
            }
        }

        public void SetEDIJobSetStatus(int jobSetId, EDIJobSetStatus status, string machineId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Changes only a set owned by this machine. For any other id it silently does
                // nothing.
                connection.Execute("UPDATE EDIJobSet SET Status = @status WHERE JobSetId = @jobSetId AND MachineId = @machineId", new { jobSetId, status, machineId });
            }
        }

        public void SetEDIJobSetEntityJobCount(int jobSetId, int count, string userName, int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // ProcessCompletedJobSets compares EntityJobCount with the number of finished
                // jobs. A set whose count is unset or below 1 never completes.
                connection.Execute("UPDATE EDIJobSet SET EntityJobCount = @count, UserName = @userName WHERE JobSetId = @jobSetId AND CompanyId = @companyId",
                    new { jobSetId, count, userName, companyId });
            }
        }

        public void ProcessCompletedJobSets()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // MIN(Status IN (4, 5)) is 1 only when every job of the set is in status 4 or 5,
                // so the count is kept only then; with no jobs it is NULL and BETWEEN fails. For
                // example, EntityJobCount 3 with three jobs all in status 4 gives 3 BETWEEN 1 AND
                // 3, so the set closes. If one of the three jobs is in status 2, the bound is 0
                // and the set stays open. With only two jobs queued, the bound is 2 and the set
                // also stays open.
                connection.Execute(
                    @"UPDATE EDIJobSet SET Status = 2 WHERE Status < 2
                      AND EntityJobCount BETWEEN 1 AND (SELECT COUNT(*) * MIN(Status IN (4, 5)) FROM EDIPatientJob j WHERE j.JobSetId = EDIJobSet.JobSetId)");
            }
        }

        public List<EDIPatientJob> TakeEDIPatientJobs(string machineId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Claiming and reading happen in one UPDATE ... RETURNING statement, so a job
                // moves from 0 to 1 as it is returned and is never handed out twice. StatusTime is
                // set so RecoverStalledEDIJobs can tell how long the job has been held. Only
                // JobId, Data and Compression are filled in on each result.
                return connection.Query<EDIPatientJob>(
                    @"UPDATE EDIPatientJob SET Status = 1, StatusTime = datetime('now')
                      WHERE Status = 0 AND JobSetId IN (SELECT JobSetId FROM EDIJobSet WHERE MachineId = @machineId AND Status < 2)
                      RETURNING JobId, Data, Compression", new { machineId }).ToList();
            }
        }

        public List<EDIJob> GetEDIJobsPendingCompliance(int jobSetId, string machineId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Only jobs in status 2 of a set that this machine owns are returned. For another
                // machine's set the list is empty.
                return connection.Query<EDIJob>(
                    @"SELECT j.JobId, j.JobSetId, j.Status FROM EDIPatientJob j JOIN EDIJobSet s USING (JobSetId)
                      WHERE j.JobSetId = @jobSetId AND s.MachineId = @machineId AND j.Status = 2", new { jobSetId, machineId }).ToList();
            }
        }

        public EDIJob GetEDIJob(int jobId, int companyId, string machineId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // LEFT JOIN keeps a job whose set row is missing findable by company; its
                // DataSourceType is then null.
                return connection.QueryFirstOrDefault<EDIJob>(
                    @"SELECT j.JobId, j.JobSetId, j.Status, s.DataSourceType FROM EDIPatientJob j LEFT JOIN EDIJobSet s USING (JobSetId)
                      WHERE j.JobId = @jobId AND (j.CompanyId = @companyId OR s.MachineId = @machineId)", new { jobId, companyId, machineId });
            }
        }

        public void SetEDIJobStatus(int jobId, EDIJobStatus status)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // StatusTime is refreshed on every change, so stall detection counts from the
                // latest status, not from creation.
                connection.Execute("UPDATE EDIPatientJob SET Status = @status, StatusTime = datetime('now') WHERE JobId = @jobId", new { jobId, status });
            }
        }

        public int RecoverStalledEDIJobs(TimeSpan stallTime, EDIJobStatus status, EDIJobStatus recoverToStatus)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The stall time becomes a negative SQLite modifier, dropping fractional seconds.
                // For example, 10 minutes gives "-600 seconds", so jobs that have sat in the given
                // status since before now minus 600 seconds are moved to recoverToStatus. Created
                // stands in when StatusTime was never set. Both times use datetime('now') text, so
                // comparing the text is valid. The number of jobs reset is returned.
                return connection.Execute(
                    @"UPDATE EDIPatientJob SET Status = @recoverToStatus, StatusTime = datetime('now')
                      WHERE Status = @status AND IFNULL(StatusTime, Created) < datetime('now', @stall)",
                    new { stall = -(long)stallTime.TotalSeconds + " seconds", status, recoverToStatus });
            }
        }

        public void AddEntityMappings(string userName, int companyId, List<EntityMapping> mappings, int jobId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Dapper runs the statement once per mapping in the sequence. A JobSetId or jobId
                // of 0 is stored as NULL, and all rows get the same jobId.
                connection.Execute(
                    @"INSERT OR REPLACE INTO EDIEntityMapping (CompanyId, EntityType, LegacyId, EncoreId, JobSetId, JobId, UserName)
                      VALUES (@companyId, @EntityType, @LegacyId, @EncoreId, NULLIF(@JobSetId, 0), NULLIF(@jobId, 0), @userName)",
                    mappings.Select(m => new { companyId, m.EntityType, m.LegacyId, m.EncoreId, m.JobSetId, jobId, userName }));
            }
        }

        public List<EntityMapping> GetEntityMappings(int companyId, EntityType entityType, int jobSetId, int legacyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A 0 in jobSetId or legacyId acts as "any". For example, jobSetId 0 with legacyId
                // 42 returns legacy id 42's mappings from every set. A stored NULL JobSetId comes
                // back as 0, undoing the NULLIF of AddEntityMappings.
                return connection.Query<EntityMapping>(
                    @"SELECT EntityType, LegacyId, EncoreId, IFNULL(JobSetId, 0) AS JobSetId FROM EDIEntityMapping
                      WHERE CompanyId = @companyId AND EntityType = @entityType AND @jobSetId IN (0, JobSetId) AND @legacyId IN (0, LegacyId)",
                    new { companyId, entityType, jobSetId, legacyId }).ToList();
            }
        }

        public List<PatientEntityMapping> GetPatientEntityMappings(int jobSetId, int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Only entity type 1 is read. The inner join drops mappings with no job and adds
                // each job's current status.
                return connection.Query<PatientEntityMapping>(
                    @"SELECT m.LegacyId, m.EncoreId AS PatientId, m.JobId, j.Status FROM EDIEntityMapping m JOIN EDIPatientJob j ON j.JobId = m.JobId
                      WHERE m.EntityType = 1 AND m.JobSetId = @jobSetId AND m.CompanyId = @companyId", new { jobSetId, companyId }).ToList();
            }
        }

        public void InsertEDIComplianceImportJob(int jobId, byte[] data, EDIDataSourceType dataSourceType, CompressionTypes compression)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Both statements run in one command, so storing the compliance data and moving
                // the patient job to status 3 are done by one call. The enums are bound as their
                // int values.
                connection.Execute(
                    @"INSERT INTO EDIComplianceImportJob (JobId, DataSourceType, Data, Compression) VALUES (@jobId, @dataSourceType, @data, @compression);
                      UPDATE EDIPatientJob SET Status = 3, StatusTime = datetime('now') WHERE JobId = @jobId",
                    new { jobId, dataSourceType, data, compression });
            }
        }

        public UploadResponse GetUploadReservation(int companyId, string clientId, long capacity, string machineId, int slotSeconds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A new slot starts at the later of now and the latest SlotEnd across all
                // reservations. On an empty table that maximum is '', which sorts below any time,
                // so the slot starts now. For example, with a latest end of 12:00:30.000, now at
                // 12:00:10 and slotSeconds 20, the slot runs from 12:00:30.000 to 12:00:50.000.
                // Nothing is inserted when slotSeconds is 0 or less or the client already has an
                // unexpired slot. The second statement returns that slot with its remaining
                // allowance, or null when there is none.
                return connection.QueryFirstOrDefault<UploadResponse>(
                    @"INSERT INTO UploadReservation (CompanyId, ClientId, MachineId, SlotStart, SlotEnd)
                      SELECT @companyId, @clientId, @machineId, s, strftime('%Y-%m-%d %H:%M:%f', s, @length)
                      FROM (SELECT MAX(" + Now + @", IFNULL(MAX(SlotEnd), '')) AS s FROM UploadReservation)
                      WHERE @slotSeconds > 0 AND NOT EXISTS (SELECT 1 FROM UploadReservation" + ClientSlot + @");
                      SELECT SlotStart, SlotEnd, @capacity - UsedBytes AS AllowanceBytes FROM UploadReservation" + ClientSlot,
                    new { companyId, clientId, capacity, machineId, slotSeconds, length = "+" + slotSeconds + " seconds" });
            }
        }

        public bool UseUploadAllowance(int companyId, string clientId, int bytes, long capacity)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Adds the bytes only when the slot has started, has not ended, and stays within
                // capacity. For example, with capacity 1000, 900 used and 200 more, 1100 > 1000,
                // so nothing changes and the result is false.
                return connection.Execute("UPDATE UploadReservation SET UsedBytes = UsedBytes + @bytes" + ClientSlot + " AND SlotStart <= " + Now + " AND UsedBytes + @bytes <= @capacity",
                    new { companyId, clientId, bytes, capacity }) == 1;
            }
        }
    }
}
