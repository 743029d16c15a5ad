/*
 * Gives an EDI client read access to the signed-in user's company. It returns which patients to
 * export (all selected, or only those changed since an export), and returns patients and other
 * entities as data containers. It also returns each patient's mappings to equipment, offices,
 * clinicians and the rest, plus device and therapy data. Each query through the export data access
 * passes the company id read from the security layer at that moment. Besides the data-access
 * object no state is kept between calls, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DAL.Interface.EDIBulkExport;
using Encore.DI;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.EDIClient;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.Security;

namespace Encore.BL.EDIBulkExport
{
    /// <summary>
    /// Reads the signed-in user's company's records out for an EDI client: the patients to export, the entities
    /// and the patients' mappings to them.
    /// </summary>
    public class EDIBulkExporter
    {
        /// <summary>
        /// Resolved by name from the DI container once per exporter instance. The therapy-download
        /// methods resolve the patient data access separately.
        /// </summary>
        private readonly IEDIBulkExportDataAccess _dataAccess = (IEDIBulkExportDataAccess)DIContext.GetObject("EDIBulkExportDataAccess");

        /// <summary>
        /// Read from the security layer on each use and never cached, so one exporter scopes each
        /// query to whichever user is signed in when that query runs.
        /// </summary>
        private static int CompanyId
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID; }
        }

        #region Patients

        /// <summary>The patients that are active or had an interaction since the filter.</summary>
        public IList<PatientSelection> GetPatientSelection(DateTime patientInteractionDateFilter)
        {
            // A null change time asks the data access for the full selection. GetPatientDelta
            // passes the export time in the same slot to narrow it to changed patients.
            return _dataAccess.GetPatientSelection(CompanyId, patientInteractionDateFilter, null);
        }

        /// <summary>The selected patients that changed after the last export (UTC).</summary>
        public IList<PatientSelection> GetPatientDelta(DateTime exportTime, DateTime patientInteractionDateFilter)
        {
            return _dataAccess.GetPatientSelection(CompanyId, patientInteractionDateFilter, exportTime);
        }

        /// <summary>
        /// Both overloads pass the company id; a null id list, as in the overload below, asks for
        /// all of the company's patients.
        /// </summary>
        public IList<PatientDT> GetPatients(IList<int> patientIDs)
        {
            return Entities<PatientDT>(EntityType.Patient, patientIDs);
        }

        public IList<PatientDT> GetPatients()
        {
            return Entities<PatientDT>(EntityType.Patient, null);
        }

        /// <summary>The active patients that have a facility patient ID to map them by.</summary>
        public int GetExpressMappingPatientCount()
        {
            return _dataAccess.GetExpressMappingPatientCount(CompanyId);
        }

        /// <summary>A patient's therapy data downloads; null when the company has no such patient.</summary>
        public TherapyDownloadsDT GetPatientTherapyData(int patientID)
        {
            // Looking the id up through the company-scoped patient mappings both checks that the
            // patient belongs to the company and supplies the GUID. SingleOrDefault throws if the
            // mapping query returns more than one row for the id.
            PatientMapping patient = Mappings<PatientMapping>(EntityType.Patient, new[] { patientID }).SingleOrDefault();
            if (patient == null)
            {
                return null;
            }
            // Downloads come from the patient data access, resolved on each call, not from the
            // export data access.
            IPatientDataAccess patients = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            // Only interaction reports whose InteractionType equals "TherapyData" are kept as
            // downloads.
            return new TherapyDownloadsDT
            {
                PatientId = patientID,
                PatientGuid = patient.PatientGuid,
                Downloads = patients.GetInteractionReportsByPatient(patientID).Where(i => i.InteractionType == "TherapyData").ToList()
            };
        }

        /// <summary>A patient's therapy data downloads by the patient's GUID; null when the company has no such patient.</summary>
        public TherapyDownloadsDT GetPatientTherapyData(Guid patientGuid)
        {
            // The GUID is turned into an id without a company check. The int overload then applies
            // that check through the patient mappings and returns null for a patient outside the
            // company.
            return GetPatientTherapyData(((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientIDByGuid(patientGuid));
        }

        #endregion

        #region Mappings of patients (by patient ids)

        /// <summary>The equipment of the patients' current masks.</summary>
        public IList<AccessoryMapping> GetAccessoryMappingList(IList<int> patientIDs)
        {
            // Each mapping method differs only in the EntityType it passes and the container type
            // it asks for. That pair must match what the data access builds for the entity type.
            return Mappings<AccessoryMapping>(EntityType.Equipment, patientIDs);
        }

        public IList<FacilityMapping> GetOfficeMappingList(IList<int> patientIDs)
        {
            // Offices, sleep labs and insurance providers all come back as FacilityMapping and are
            // told apart only by the EntityType requested.
            return Mappings<FacilityMapping>(EntityType.Office, patientIDs);
        }

        public IList<ClinicianMapping> GetClinicianMappingList(IList<int> patientIDs)
        {
            return Mappings<ClinicianMapping>(EntityType.Clinician, patientIDs);
        }

        public IList<ClinicalAssistantMapping> GetClinicalAssistantMappingList(IList<int> patientIDs)
        {
            return Mappings<ClinicalAssistantMapping>(EntityType.ClinicalAssistant, patientIDs);
        }

        /// <summary>The users who see the patients through their patient groups.</summary>
        public IList<UserMapping> GetUserMappingList(IList<int> patientIDs)
        {
            return Mappings<UserMapping>(EntityType.User, patientIDs);
        }

        public IList<PhysicianMapping> GetPhysicianMappingList(IList<int> patientIDs)
        {
            return Mappings<PhysicianMapping>(EntityType.Physician, patientIDs);
        }

        public IList<FacilityMapping> GetSleepLabMappingList(IList<int> patientIDs)
        {
            return Mappings<FacilityMapping>(EntityType.SleepLab, patientIDs);
        }

        public IList<FacilityMapping> GetInsuranceProviderMappingList(IList<int> patientIDs)
        {
            // Insurance providers are requested with EntityType.InsuranceCompany.
            return Mappings<FacilityMapping>(EntityType.InsuranceCompany, patientIDs);
        }

        public IList<PatientMapping> GetPatientMappingList(IList<int> patientIDs)
        {
            return Mappings<PatientMapping>(EntityType.Patient, patientIDs);
        }

        #endregion

        #region Entities (all, or by ids)

        public IList<Equipment> GetAllEquipmentDataContainers()
        {
            // A null id list asks for every entity of the type in the company; the overloads
            // taking ids narrow that to the ids given.
            return Entities<Equipment>(EntityType.Equipment, null);
        }

        public IList<Office> GetAllOfficeDataContainers()
        {
            return Entities<Office>(EntityType.Office, null);
        }

        public IList<Office> GetOfficeDataContainers(IList<int> officeIDs)
        {
            return Entities<Office>(EntityType.Office, officeIDs);
        }

        public IList<Clinician> GetAllClinicianDataContainers()
        {
            return Entities<Clinician>(EntityType.Clinician, null);
        }

        public IList<Clinician> GetClinicianDataContainers(IList<int> clinicianIDs)
        {
            return Entities<Clinician>(EntityType.Clinician, clinicianIDs);
        }

        public IList<ClinicalAssistant> GetAllClinicalAssistantDataContainers()
        {
            return Entities<ClinicalAssistant>(EntityType.ClinicalAssistant, null);
        }

        public IList<ClinicalAssistant> GetClinicalAssistantDataContainers(IList<int> clinicalAssistantIDs)
        {
            return Entities<ClinicalAssistant>(EntityType.ClinicalAssistant, clinicalAssistantIDs);
        }

        public IList<User> GetAllUserDataContainers()
        {
            return Entities<User>(EntityType.User, null);
        }

        public IList<User> GetUserDataContainers(IList<int> userIDs)
        {
            return Entities<User>(EntityType.User, userIDs);
        }

        public IList<Physician> GetAllPhysicianDataContainers()
        {
            return Entities<Physician>(EntityType.Physician, null);
        }

        public IList<Physician> GetPhysicianDataContainers(IList<int> physicianIDs)
        {
            return Entities<Physician>(EntityType.Physician, physicianIDs);
        }

        public IList<SleepLab> GetAllSleepLabDataContainers()
        {
            return Entities<SleepLab>(EntityType.SleepLab, null);
        }

        public IList<SleepLab> GetSleepLabDataContainers(IList<int> sleepLabIDs)
        {
            return Entities<SleepLab>(EntityType.SleepLab, sleepLabIDs);
        }

        public IList<InsuranceProvider> GetAllInsuranceProviderDataContainers()
        {
            return Entities<InsuranceProvider>(EntityType.InsuranceCompany, null);
        }

        public IList<InsuranceProvider> GetInsuranceProviderDataContainers(IList<int> insuranceIDs)
        {
            return Entities<InsuranceProvider>(EntityType.InsuranceCompany, insuranceIDs);
        }

        #endregion

        #region Device data

        public IList<PrivateLabelDeviceDT> GetAllPrivateLabelDeviceDataContainers()
        {
            // The three device queries take only the company id, with no patient or id filter.
            return _dataAccess.GetPrivateLabelDevices(CompanyId);
        }

        /// <summary>The AutoIQ trial status of the patients that have one.</summary>
        public IList<AutoIQTrialStatusDT> GetDeviceTrialStatusData()
        {
            return _dataAccess.GetAutoIQTrialStatus(CompanyId);
        }

        public IList<DeviceStatusDT> GetDeviceStatusData()
        {
            return _dataAccess.GetDeviceStatus(CompanyId);
        }

        #endregion

        /// <summary>The company's entities of the type, active or not; those of the ids when given.</summary>
        private IList<T> Entities<T>(EntityType entityType, IList<int> ids)
        {
            // Scopes every entity query to the current company; the last two arguments are always
            // null and false here.
            return _dataAccess.GetEntities<T>(entityType, CompanyId, ids, null, false);
        }

        private IList<T> Mappings<T>(EntityType entityType, IList<int> patientIDs)
        {
            // Every mapping query, including the ownership check in GetPatientTherapyData, is
            // scoped to the current company here.
            return _dataAccess.GetPatientMappings<T>(entityType, CompanyId, patientIDs);
        }
    }
}
