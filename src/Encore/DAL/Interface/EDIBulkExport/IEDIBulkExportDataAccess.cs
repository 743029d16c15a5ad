using System;
using System.Collections.Generic;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.EDIClient;
using Encore.EDI.DataContainers.Types.DeviceData;

namespace Encore.DAL.Interface.EDIBulkExport
{
    /// <summary>Data access of what EDI reads out of Encore.</summary>
    public interface IEDIBulkExportDataAccess
    {
        /// <summary>
        /// A company's entities of a type as T (an EDI container or list item), each with a GUID; narrowed to the
        /// ids and the offices (by GUID) when given, and to active ones when asked.
        /// </summary>
        IList<T> GetEntities<T>(EntityType entityType, int companyId, IEnumerable<int> ids, IEnumerable<Guid> officeGuids, bool activeOnly);

        /// <summary>The mappings (T) of the company's patients of the ids to the entities of a type.</summary>
        IList<T> GetPatientMappings<T>(EntityType entityType, int companyId, IEnumerable<int> patientIds);

        /// <summary>
        /// The company's patients that are active or had an interaction since the filter; only those changed
        /// after modifiedSince (UTC) when it is given.
        /// </summary>
        IList<PatientSelection> GetPatientSelection(int companyId, DateTime interactionDateFilter, DateTime? modifiedSince);

        /// <summary>The company's active patients that have a facility patient ID to map them by.</summary>
        int GetExpressMappingPatientCount(int companyId);

        IList<PrivateLabelDeviceDT> GetPrivateLabelDevices(int companyId);

        /// <summary>The trial status of the company's patients that have one.</summary>
        IList<AutoIQTrialStatusDT> GetAutoIQTrialStatus(int companyId);

        IList<DeviceStatusDT> GetDeviceStatus(int companyId);
    }
}
