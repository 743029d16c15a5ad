/*
 * Serves the reads that EDI export makes from the database through Dapper, with each method
 * opening its own SQLite connection. Entity reads take a base query per entity type from a
 * dictionary. GetEntities first gives a GUID to every row that lacks one, then wraps the base
 * query in an outer SELECT that adds id, office and active filters. Patient mappings wrap a
 * per-type query in the same way and keep only the given patients of the company. The remaining
 * methods read one company's patient selection, mappable-patient count, private-label devices,
 * trial status and device status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface.EDIBulkExport;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.EDIClient;
using Encore.EDI.DataContainers.Types.DeviceData;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of what EDI reads out of Encore. Each entity query gives Id, Guid, ExternalId, Name, IsActive and
    /// OfficeGuid (for the lists) and the columns of the entity's EDI container; users, physicians, sleep labs, insurance
    /// providers and equipment take their GUIDs from the EntityGuid table.
    /// </summary>
    public class EDIBulkExportDataAccess : IEDIBulkExportDataAccess
    {
        #region Fields

        /// <summary>
        /// Base query shared by users, clinicians and clinical assistants. The role-limited
        /// variants append " AND ..." to it, so it must keep ending in its WHERE clause. Names read
        /// "Last, First" through SQLite's || operator, and ExternalId is always null.
        /// </summary>
        private const string UserQuery =
            @"SELECT u.UserId AS Id, g.Guid, NULL AS ExternalId, p.LastName || ', ' || p.FirstName AS Name, u.IsActive, o.OfficeGuid,
                     u.UserName, p.FirstName, p.LastName, u.OfficeId
              FROM Users u JOIN Person p ON p.PersonId = u.UserId JOIN Office o ON o.OfficeId = u.OfficeId
              LEFT JOIN EntityGuid g ON g.EntityType = 6 AND g.EntityId = u.UserId WHERE u.CompanyId = @companyId";

        private static readonly Dictionary<EntityType, string> _entityQueries = new Dictionary<EntityType, string>
        {
            { EntityType.Patient,
                @"SELECT pa.PatientId AS Id, pa.PatientGuid AS Guid, pa.FacilityPatientID AS ExternalId, p.LastName || ', ' || p.FirstName AS Name,
                         pa.IsActive, o.OfficeGuid, p.FirstName, p.MiddleName, p.LastName, pa.BirthDate, pa.Gender, pa.Street1, pa.Street2, pa.City,
                         pa.State, pa.PostalCode, pa.Country, pa.HomePhone, pa.Email, pa.OfficeId, pa.ClinicianId, pa.SleepDoctorId,
                         pa.PcpId AS PrimaryCarePhysicianId, pa.ReferringPhysicianId, pa.SleepLabId,
                         (SELECT EntityId FROM PatientLink WHERE PatientId = pa.PatientId AND EntityType = 5) AS ClinicalAssistantId,
                         (SELECT EntityId FROM PatientLink WHERE PatientId = pa.PatientId AND EntityType = 9) AS InsuranceProviderId
                  FROM Patient pa JOIN Person p ON p.PersonId = pa.PatientId JOIN Office o ON o.OfficeId = pa.OfficeId WHERE pa.CompanyId = @companyId" },
            { EntityType.Office,
                @"SELECT OfficeId AS Id, OfficeGuid AS Guid, ExternalId, Name, IsActive, OfficeGuid, Address, City, State, PostalCode, Phone
                  FROM Office WHERE CompanyId = @companyId" },
            { EntityType.SleepLab,
                @"SELECT s.SleepLabId AS Id, g.Guid, s.ExternalId, s.Name, s.IsActive, NULL AS OfficeGuid, s.Street1, s.Street2, s.City, s.State,
                         s.PostalCode, s.Country
                  FROM SleepLab s LEFT JOIN EntityGuid g ON g.EntityType = 3 AND g.EntityId = s.SleepLabId WHERE s.CompanyId = @companyId AND s.IsDeleted = 0" },
            { EntityType.Clinician, UserQuery + " AND u.UserId IN (SELECT UserId FROM UserRole WHERE RoleId = 2)" },
            { EntityType.ClinicalAssistant, UserQuery + " AND u.UserId IN (SELECT UserId FROM UserRole WHERE RoleId = 5)" },
            { EntityType.User, UserQuery },
            { EntityType.Physician,
                @"SELECT ph.PersonId AS Id, g.Guid, ph.ExternalId, p.LastName || ', ' || p.FirstName AS Name, ph.IsActive, NULL AS OfficeGuid,
                         p.FirstName, p.LastName, ph.Title, ph.GroupPractice
                  FROM Physician ph JOIN Person p ON p.PersonId = ph.PersonId LEFT JOIN EntityGuid g ON g.EntityType = 7 AND g.EntityId = ph.PersonId
                  WHERE ph.CompanyId = @companyId AND ph.IsDeleted = 0" },
            { EntityType.Equipment,
                @"SELECT l.ListItemId AS Id, g.Guid, l.ExternalId, l.Name, l.IsActive, NULL AS OfficeGuid, l.Name AS Description,
                         l.ListType AS EquipmentType, l.Model
                  FROM ListItem l LEFT JOIN EntityGuid g ON g.EntityType = 8 AND g.EntityId = l.ListItemId
                  WHERE l.CompanyId = @companyId AND l.ListType IN (1, 4, 5, 7) AND l.IsDeleted = 0" },
            { EntityType.InsuranceCompany,
                @"SELECT i.ProviderId AS Id, g.Guid, i.ExternalId, i.Name, i.IsActive, NULL AS OfficeGuid, i.Address, i.City, i.State, i.PostalCode, i.Phone
                  FROM InsuranceProvider i LEFT JOIN EntityGuid g ON g.EntityType = 9 AND g.EntityId = i.ProviderId
                  WHERE i.CompanyId = @companyId AND i.IsDeleted = 0" }
        };

        /// <summary>Per entity type, the patients' mappings to its entities (accessories: the equipment of the current masks).</summary>
        private static readonly Dictionary<EntityType, string> _mappingQueries = new Dictionary<EntityType, string>
        {
            { EntityType.Patient, "SELECT PatientId, PatientGuid, FacilityPatientID AS ExternalId FROM Patient" },
            { EntityType.Office, "SELECT PatientId, OfficeId AS FacilityId FROM Patient" },
            { EntityType.SleepLab, "SELECT PatientId, SleepLabId AS FacilityId FROM Patient WHERE SleepLabId IS NOT NULL" },
            { EntityType.InsuranceCompany, "SELECT PatientId, EntityId AS FacilityId FROM PatientLink WHERE EntityType = 9" },
            { EntityType.Clinician, "SELECT PatientId, ClinicianId FROM Patient WHERE ClinicianId IS NOT NULL" },
            { EntityType.ClinicalAssistant, "SELECT PatientId, EntityId AS ClinicalAssistantId FROM PatientLink WHERE EntityType = 5" },
            { EntityType.User, "SELECT pa.PatientId, ug.UserId FROM Patient pa JOIN UserPatientGroup ug ON ug.PatientGroupId = pa.PatientGroupId" },
            { EntityType.Physician,
                @"SELECT PatientId, SleepDoctorId AS PhysicianId, 'SleepDoctor' AS PhysicianType FROM Patient WHERE SleepDoctorId IS NOT NULL
                  UNION ALL SELECT PatientId, PcpId, 'PrimaryCare' FROM Patient WHERE PcpId IS NOT NULL
                  UNION ALL SELECT PatientId, ReferringPhysicianId, 'Referring' FROM Patient WHERE ReferringPhysicianId IS NOT NULL" },
            { EntityType.Equipment, "SELECT PatientId, MaskId AS EquipmentId FROM MaskPrescription WHERE IsCurrent = 1" }
        };

        #endregion

        /// <summary>
        /// A type without an entry in the query dictionary throws KeyNotFoundException from the
        /// indexer.
        /// </summary>
        public IList<T> GetEntities<T>(EntityType entityType, int companyId, IEnumerable<int> ids, IEnumerable<Guid> officeGuids, bool activeOnly)
        {
            string query = _entityQueries[entityType];
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // entities stored by other screens get their GUID the first time EDI reads them
                EntityType guidType = entityType == EntityType.Clinician || entityType == EntityType.ClinicalAssistant ? EntityType.User : entityType;
                // Clinicians and clinical assistants are users, so their GUIDs are added under the
                // User type. ToList reads all the ids before any GUID is inserted.
                foreach (int id in connection.Query<int>("SELECT Id FROM (" + query + ") WHERE Guid IS NULL", new { companyId }).ToList())
                {
                    // Each call stores a new GUID for one entity, so the read below sees no null
                    // Guid for these rows.
                    new EDIImportDataAccess().AddEntityGuid(guidType, id);
                }
                // "WHERE 1 = 1" lets each optional filter start with AND. Example: ids {4, 7} with
                // activeOnly gives "... WHERE 1 = 1 AND Id IN @ids AND IsActive = 1 ORDER BY Name,
                // Id". Null ids or offices add no filter, whereas an empty list matches no row.
                // Office GUIDs are compared in their string form.
                return connection.Query<T>(
                    "SELECT * FROM (" + query + ") WHERE 1 = 1" + (ids != null ? " AND Id IN @ids" : string.Empty) +
                    (officeGuids != null ? " AND OfficeGuid IN @offices" : string.Empty) + (activeOnly ? " AND IsActive = 1" : string.Empty) +
                    " ORDER BY Name, Id",
                    new { companyId, ids, offices = officeGuids != null ? officeGuids.Select(g => g.ToString()) : null }).ToList();
            }
        }

        public IList<T> GetPatientMappings<T>(EntityType entityType, int companyId, IEnumerable<int> patientIds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The mapping queries do not filter by company, so the subquery keeps only
                // patients of this company, in addition to the requested ids.
                return connection.Query<T>(
                    "SELECT * FROM (" + _mappingQueries[entityType] + @") WHERE PatientId IN @patientIds
                       AND PatientId IN (SELECT PatientId FROM Patient WHERE CompanyId = @companyId) ORDER BY PatientId",
                    new { companyId, patientIds }).ToList();
            }
        }

        public IList<PatientSelection> GetPatientSelection(int companyId, DateTime interactionDateFilter, DateTime? modifiedSince)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A patient qualifies when active, or when it has an interaction at or after the
                // filter. Its modification date falls back to its creation date. A null
                // modifiedSince turns off the date test, and otherwise the date must be strictly
                // later.
                return connection.Query<PatientSelection>(
                    @"SELECT pa.PatientId, pa.PatientGuid, pa.FacilityPatientID AS ExternalId, COALESCE(m.Modified, pa.Created) AS ModificationDate
                      FROM Patient pa LEFT JOIN PatientModification m ON m.PatientId = pa.PatientId
                      WHERE pa.CompanyId = @companyId
                        AND (pa.IsActive = 1 OR EXISTS (SELECT 1 FROM Interaction i WHERE i.PatientId = pa.PatientId AND i.InteractionTime >= @interactionDateFilter))
                        AND (@modifiedSince IS NULL OR COALESCE(m.Modified, pa.Created) > @modifiedSince)
                      ORDER BY pa.PatientId",
                    new { companyId, interactionDateFilter, modifiedSince }).ToList();
            }
        }

        public int GetExpressMappingPatientCount(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A NULL FacilityPatientID also fails the <> '' test, so only active patients with
                // a non-empty ID are counted.
                return connection.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM Patient WHERE CompanyId = @companyId AND IsActive = 1 AND FacilityPatientID <> ''", new { companyId });
            }
        }

        public IList<PrivateLabelDeviceDT> GetPrivateLabelDevices(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Name and model of the company's private-label devices, sorted by name.
                return connection.Query<PrivateLabelDeviceDT>(
                    "SELECT Name, Model FROM PrivateLabelDevice WHERE CompanyId = @companyId ORDER BY Name", new { companyId }).ToList();
            }
        }

        public IList<AutoIQTrialStatusDT> GetAutoIQTrialStatus(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Only patients whose AutoBiLevelTrial is set, with the trial flag and start
                // renamed to the container's fields.
                return connection.Query<AutoIQTrialStatusDT>(
                    @"SELECT PatientId, PatientGuid, AutoBiLevelTrial AS InTrial, AutoIQTrialStart AS TrialStart FROM Patient
                      WHERE CompanyId = @companyId AND AutoBiLevelTrial IS NOT NULL ORDER BY PatientId", new { companyId }).ToList();
            }
        }

        public IList<DeviceStatusDT> GetDeviceStatus(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The join to Patient gives both the company filter and the patient GUID. Rows are
                // ordered by patient, then by serial number.
                return connection.Query<DeviceStatusDT>(
                    @"SELECT d.PatientId, pa.PatientGuid, d.SerialNumber, d.Status, d.StatusDate FROM DeviceStatus d
                      JOIN Patient pa ON pa.PatientId = d.PatientId WHERE pa.CompanyId = @companyId ORDER BY d.PatientId, d.SerialNumber",
                    new { companyId }).ToList();
            }
        }
    }
}
