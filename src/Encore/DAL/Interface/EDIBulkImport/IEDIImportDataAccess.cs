using System;
using Compression;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Types.DeviceData;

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
    }
}
