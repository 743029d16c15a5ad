using System;
using System.Collections.Generic;
using Compression;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.DeviceData;
using RI.Encore.Web.Containers.ScheduleMgmt;

namespace Encore.DAL.Interface.EDIBulkImport
{
    /// <summary>Data access of what EDI brings into Encore beyond the entities the business objects store.</summary>
    public interface IEDIImportDataAccess
    {
        /// <summary>The company's equipment item of the type and description (any case); null when there is none.</summary>
        EquipmentData GetEDIEquipmentByDescription(int companyID, EquipmentType equipmentType, string equipmentDescription);

        /// <summary>Gives an entity of a table without GUIDs a new GUID and returns it.</summary>
        Guid AddEntityGuid(EntityType entityType, int entityId);

        /// <summary>Makes the entity the patient's clinical assistant or insurance provider.</summary>
        void SetPatientLink(int patientId, EntityType entityType, int entityId);

        /// <summary>Stores a private-label device of the company, replacing one of the same name.</summary>
        void SetPrivateLabelDevice(int companyId, PrivateLabelDeviceDT device);

        /// <summary>Stores the AutoIQ trial status of the company's patient of the GUID; false when there is none.</summary>
        bool SetAutoIQTrialStatus(int companyId, AutoIQTrialStatusDT status);

        /// <summary>Stores the status of a device of the company's patient of the GUID; false when there is none.</summary>
        bool SetDeviceStatus(int companyId, DeviceStatusDT status);

        /// <summary>Queues serialized patients of an EDI job set for creation.</summary>
        void InsertEDIPatientCreationJob(int jobSetID, int companyId, string userName, byte[] data, CompressionTypes compression);

        void AddEDIJobSet(int companyId, string userName, EDIJobSet jobSet);

        List<EDIJobSet> GetActiveEDIJobSets(int companyId);

        EDIJobSet GetEDIJobSet(int jobSetId, int companyId, string machineId);

        void SetEDIJobSetStatus(int jobSetId, EDIJobSetStatus status, string machineId);

        void SetEDIJobSetEntityJobCount(int jobSetId, int count, string userName, int companyId);

        void ProcessCompletedJobSets();

        /// <summary>Takes the queued jobs of the machine's active job sets: they become in progress.</summary>
        List<EDIPatientJob> TakeEDIPatientJobs(string machineId);

        List<EDIJob> GetEDIJobsPendingCompliance(int jobSetId, string machineId);

        EDIJob GetEDIJob(int jobId, int companyId, string machineId);

        void SetEDIJobStatus(int jobId, EDIJobStatus status);

        int RecoverStalledEDIJobs(TimeSpan stallTime, EDIJobStatus status, EDIJobStatus recoverToStatus);

        void AddEntityMappings(string userName, int companyId, List<EntityMapping> mappings, int jobId);

        /// <summary>The company's mappings of the entity type, of the job set and old id only unless they are 0.</summary>
        List<EntityMapping> GetEntityMappings(int companyId, EntityType entityType, int jobSetId, int legacyId);

        List<PatientEntityMapping> GetPatientEntityMappings(int jobSetId, int companyId);

        void InsertEDIComplianceImportJob(int jobId, byte[] data, EDIDataSourceType dataSourceType, CompressionTypes compression);

        /// <summary>The client's slot that has not ended; reserves the next free one when it has none and slotSeconds is above 0.</summary>
        UploadResponse GetUploadReservation(int companyId, string clientId, long capacity, string machineId, int slotSeconds);

        bool UseUploadAllowance(int companyId, string clientId, int bytes, long capacity);
    }
}
