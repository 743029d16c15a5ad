using System;
using System.Collections.Generic;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.EDIClient;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.BL.EDIBulkExport;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.Interaction;

namespace Encore.BL.Facades
{
    /// <summary>
    /// This interface provides an API to the public methods functions.
    /// </summary>
    public static class EDIBulkExportFacade
    {
        /// <summary>
        /// This exporter is created once, when the class is first used, and is shared by every
        /// caller and thread. Any state it holds is common to all exports in the process.
        /// </summary>
        private static EDIBulkExporter ediBulkExporter = new EDIBulkExporter();

        #region Patient Data Containers

        /// <summary>
        /// Get all Patient Selection Data Container
        /// </summary>
        /// <returns>Returns the Patient Selection data container</returns>
        public static IList<PatientSelection> GetPatientSelection(DateTime patientInteractionDateFilter)
        {
            // The date filter is forwarded unchanged. This facade sets no default, so
            // DateTime.MinValue or any other value reaches the exporter as is.
            return ediBulkExporter.GetPatientSelection(patientInteractionDateFilter);
        }

        /// <summary>
        /// Gets all patient selection list based on the delta filter.
        /// This filters on ModificationDate/CreationDate. ModificationDate could be NULL
        /// and will be set to creation date by the caller.
        /// </summary>
        /// <param name="exportTime">Patient last export time.</param>
        /// <returns>Returns the Patient Selection data container list.</returns>
        public static IList<PatientSelection> GetPatientDelta(DateTime exportTime, DateTime patientInteractionDateFilter)
        {

            // Both dates go straight to the exporter. The null ModificationDate handling in the
            // summary does not happen in this facade.
            return ediBulkExporter.GetPatientDelta(exportTime, patientInteractionDateFilter);
        }
        /// <summary>
        /// Get all patient Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the patient data container</returns>
        public static IList<PatientDT> GetPatients(IList<int> patientIDS)
        {
            // Restricts the result to the given IDs; the parameterless overload returns every
            // patient. The ID list is passed as is, so null and empty lists are handled by the
            // exporter.
            return ediBulkExporter.GetPatients(patientIDS);
        }

        /// <summary>
        /// Get all patient Data Containers
        /// </summary>
        /// <returns>Returns the patient data container</returns>
        public static IList<PatientDT> GetPatients()
        {
            // Unfiltered overload: returns all patients the exporter yields, with no ID
            // restriction.
            return ediBulkExporter.GetPatients();
        }

        public static int GetExpressMappingPatientCount()
        {
            // Returns only a count, not patient rows.
            return ediBulkExporter.GetExpressMappingPatientCount();
        }
        #endregion Patient Data Containers

        #region Equipment Data Containers
        /// <summary>
        /// Gets Equipment Data Container
        /// </summary>
        /// <returns>returns the equipemnt data container</returns>
        public static IList<Equipment> GetAllEquipmentDataContainers()
        {
            // No patient or ID filter is applied here; the full equipment set comes back.
            return ediBulkExporter.GetAllEquipmentDataContainers();
        }
        
        /// <summary>
        /// Get all Accessory Mapping Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the Accessory Mapping data container list</returns>
        public static IList<AccessoryMapping> GetAccessoryMappingList(IList<int> patientIDs)
        {
            // Takes patient IDs, in contrast to the Get...DataContainers methods below, which take
            // IDs of the related entities.
            return ediBulkExporter.GetAccessoryMappingList(patientIDs);
        }
        #endregion Equipment Data Containers


        #region PrivateLabel Equipment Data Containers
        /// <summary>
        /// Get all Private Label Equipment Data Containers
        /// </summary>
        /// <returns>Returns the Private Label Device data container</returns>
        public static IList<PrivateLabelDeviceDT> GetAllPrivateLabelDeviceDataContainers()
        {
            // No ID filter; returns every private label device the exporter yields.
            return ediBulkExporter.GetAllPrivateLabelDeviceDataContainers();
        }
        #endregion PrivateLabel Data Containers

        #region Office Data Containers

        /// <summary>
        /// Get all Office Mapping Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the Office Mapping data container list</returns>
        public static IList<FacilityMapping> GetOfficeMappingList(IList<int> patientIDs)
        {
            // The doc comment on GetOfficeDataContainers describes its input as the offices mapped
            // to the patient, so these mappings lead into that call.
            return ediBulkExporter.GetOfficeMappingList(patientIDs);
        }

        /// <summary>
        /// gets all Office Data Containers
        /// </summary>
        /// <returns>Retruns all Office Data Container </returns>

        public static IList<Office> GetAllOfficeDataContainers()
        {
            // Unfiltered counterpart of GetOfficeDataContainers.
            return ediBulkExporter.GetAllOfficeDataContainers();

        }

        /// <summary>
        /// gets Office Data Containers
        /// </summary>
        /// <param name="officeIDs">The list of the offices that are mapped to the patient</param>
        /// <returns>Retruns Office Data Container In the List</returns>

        public static IList<Office> GetOfficeDataContainers(IList<int> officeIDs)
        {
            // Takes office IDs, not patient IDs. Passing patient IDs still compiles, because both
            // are IList<int>.
            return ediBulkExporter.GetOfficeDataContainers(officeIDs);
        }

        #endregion Office Data Contianers

        #region Clinicians Data Containers

        /// <summary>
        /// Get all Clinician Mapping Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the Clinician Mapping data container list</returns>
        public static IList<ClinicianMapping> GetClinicianMappingList(IList<int> patientIDs)
        {
            // Patient-keyed mapping lookup; it leads into GetClinicianDataContainers the same way
            // the office mappings lead into GetOfficeDataContainers.
            return ediBulkExporter.GetClinicianMappingList(patientIDs);
        }

        /// <summary>
        /// Get All Clinician Data Containers
        /// </summary>
        /// <returns>Returns all Clinician Data Container</returns>
        public static IList<Clinician> GetAllClinicianDataContainers()
        {
            return ediBulkExporter.GetAllClinicianDataContainers();
        }

        /// <summary>
        /// Get Clinician Data Containers
        /// </summary>
        /// <param name="clinicianIDs">The list of the clinicians that are mapped the patient</param>
        /// <returns>Returns the Clinician Data Container in the list</returns>
        public static IList<Clinician> GetClinicianDataContainers(IList<int> clinicianIDs)
        {
            // Takes clinician IDs. Like every ID-list method here, the type does not tell the ID
            // kind apart from patient IDs.
            return ediBulkExporter.GetClinicianDataContainers(clinicianIDs);
        }

        #endregion Clinicians Data Containers

        #region Clinical Assistant Data Containers

        /// <summary>
        /// Get all Clinical Assistant Mapping Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the Clinical Assistant Mapping data container list</returns>
        public static IList<ClinicalAssistantMapping> GetClinicalAssistantMappingList(IList<int> patientIDs)
        {
            // Patient-keyed mapping lookup for clinical assistants.
            return ediBulkExporter.GetClinicalAssistantMappingList(patientIDs);
        }

        /// <summary>
        /// Get All ClinicalAssistant Data Containers
        /// </summary>
        /// <returns>Returns all ClinicalAssistant Data Container</returns>
        public static IList<ClinicalAssistant> GetAllClinicalAssistantDataContainers()
        {
            return ediBulkExporter.GetAllClinicalAssistantDataContainers();
        }

        /// <summary>
        /// Get ClinicalAssistant Data Containers
        /// </summary>
        /// <param name="clinicalAssistantIDs">The list of the clinical assistants that are mapped the patient</param>
        /// <returns>Returns the ClinicalAssistant Data Container in the list</returns>
        public static IList<ClinicalAssistant> GetClinicalAssistantDataContainers(IList<int> clinicalAssistantIDs)
        {
            // Takes clinical assistant IDs, not patient IDs.
            return ediBulkExporter.GetClinicalAssistantDataContainers(clinicalAssistantIDs);
        }

        #endregion Clinical Assistant Data Containers

        #region User Data Containers

        /// <summary>
        /// Get all User Mapping Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the User Mapping data container list</returns>
        public static IList<UserMapping> GetUserMappingList(IList<int> patientIDs)
        {
            // Patient-keyed mapping lookup for users.
            return ediBulkExporter.GetUserMappingList(patientIDs);
        }

        /// <summary>
        /// Get All User Data Containers
        /// </summary>
        /// <returns>Returns all User Data Container</returns>
        public static IList<User> GetAllUserDataContainers()
        {
            return ediBulkExporter.GetAllUserDataContainers();
        }

        /// <summary>
        /// Get User Data Containers
        /// </summary>
        /// <param name="userIDs">The list of the users that are mapped the patient</param>
        /// <returns>Returns the User Data Container in the list</returns>
        public static IList<User> GetUserDataContainers(IList<int> userIDs)
        {
            // Takes user IDs, not patient IDs.
            return ediBulkExporter.GetUserDataContainers(userIDs);
        }

        #endregion User Data Containers

        #region TherapyData Data Containers

        /// <summary>
        /// Get all TherapyData 
        /// </summary>
        /// <returns>Returns the TherapyData</returns>
        public static TherapyDownloadsDT GetPatientTherapyData(int patientID)
        {
            // Looks up by integer patient ID; the overload below takes the patient Guid. Both
            // return the same TherapyDownloadsDT type.
            return ediBulkExporter.GetPatientTherapyData(patientID);
        }

        /// <summary>
        /// Get all TherapyData 
        /// </summary>
        /// <returns>Returns the TherapyData</returns>
        public static TherapyDownloadsDT GetPatientTherapyData(Guid patientGuid)
        {
            // Guid-keyed overload. Overload resolution picks between this and the int version by
            // argument type.
            return ediBulkExporter.GetPatientTherapyData(patientGuid);
        }

        /// <summary>
        /// Get all Physician Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the Physician Mapping data container list</returns>
        public static IList<PhysicianMapping> GetPhysicianMappingList(IList<int> patientIDs)
        {
            // Takes patient IDs and yields physician mappings; GetPhysicianDataContainers takes
            // the physician IDs.
            return ediBulkExporter.GetPhysicianMappingList(patientIDs);
        }
        #endregion TherapyData Data Containers

        #region SleepLab Data Containers
        /// <summary>
        /// Get all SleepLab Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the SleepLab Mapping data container list</returns>
        public static IList<FacilityMapping> GetSleepLabMappingList(IList<int> patientIDs)
        {
            // Returns FacilityMapping, the same type as the office and insurance provider mapping
            // lists. The type alone does not show which kind of facility a list holds, so keep
            // track of which call produced it.
            return ediBulkExporter.GetSleepLabMappingList(patientIDs);
        }
        #endregion SleepLab Data Containers

        #region InsuranceProvider Data Containers
        /// <summary>
        /// Gets InsuranceProvider Mapping 
        /// </summary>
        /// <returns>returns the InsuranceProvider data container</returns>
        public static IList<FacilityMapping> GetInsuranceProviderMappingList(IList<int> patientIDs)
        {
            // Also returns FacilityMapping; see the note on GetSleepLabMappingList.
            return ediBulkExporter.GetInsuranceProviderMappingList(patientIDs);
        }
        #endregion InsuranceProvider Data Containers

        #region Physician Containers

        /// <summary>
        /// Get Physician Data Containers
        /// </summary>
        /// <param name="physicianIDs">The list of the Physicians that are mapped the patient</param>
        /// <returns>Returns the Physician Data Container in the list</returns>
        public static IList<Physician> GetPhysicianDataContainers(IList<int> physicianIDs)
        {
            // Takes physician IDs, not patient IDs.
            return ediBulkExporter.GetPhysicianDataContainers(physicianIDs);
        }

        /// <summary>
        /// Get All Physician Data Containers
        /// </summary>
        /// <returns>Returns all Physician Data Container</returns>
        public static IList<Physician> GetAllPhysicianDataContainers()
        {
            return ediBulkExporter.GetAllPhysicianDataContainers();
        }

        #endregion Physician Containers

        #region SleepLab Containers

        /// <summary>
        /// Gets SleepLab Data Containers
        /// </summary>
        /// <param name="sleepLabIDs">The list of the SleepLabs that are mapped the patient</param>
        /// <returns>Returns the SleepLab Data Container in the list</returns>
        public static IList<SleepLab> GetSleepLabDataContainers(IList<int> sleepLabIDs)
        {
            // Takes sleep lab IDs, not patient IDs.
            return ediBulkExporter.GetSleepLabDataContainers(sleepLabIDs);
        }

        /// <summary>
        /// Gets All SleepLab Data Containers
        /// </summary>
        /// <returns>Returns all SleepLab Data Container</returns>
        public static IList<SleepLab> GetAllSleepLabDataContainers()
        {
            return ediBulkExporter.GetAllSleepLabDataContainers();
        }

        #endregion SleepLab Containers

        #region InsuranceProvider Containers

        /// <summary>
        /// Gets InsuranceProvider Data Containers
        /// </summary>
        /// <param name="insuranceIDs">The list of the InsuranceProviders that are mapped the patient</param>
        /// <returns>Returns the InsuranceProvider Data Container in the list</returns>
        public static IList<InsuranceProvider> GetInsuranceProviderDataContainers(IList<int> insuranceIDs)
        {
            // Takes insurance provider IDs, not patient IDs.
            return ediBulkExporter.GetInsuranceProviderDataContainers(insuranceIDs);
        }

        /// <summary>
        /// Gets all InsuranceProvider Data Containers
        /// </summary>
        /// <returns>Returns all InsuranceProvider Data Container</returns>
        public static IList<InsuranceProvider> GetAllInsuranceProviderDataContainers()
        {
            return ediBulkExporter.GetAllInsuranceProviderDataContainers();
        }

        #endregion InsuranceProvider Containers


        #region Patient Mapping Data Containers

        /// <summary>
        /// Get all Patient Mapping Data Containers By Patient IDs
        /// </summary>
        /// <returns>Returns the Patient Mapping data container list</returns>
        public static IList<PatientMapping> GetPatientMappingList(IList<int> patientIDs)
        {
            // Patient-keyed like the other mapping lists.
            return ediBulkExporter.GetPatientMappingList(patientIDs);
        }

        #endregion Patient Mapping Data Containers
        #region AutoIQTrialStatus

        /// <summary>
        /// Gets the device AutoIQ trial status. 
        /// This Object is to provide AutoIQ Trial status to EDI. 
        /// This Object is used in EDI Bulk Import/Export
        /// </summary>
        /// <returns>Returns the device AutoIQ trial status list</returns>
        public static IList<AutoIQTrialStatusDT> GetDeviceTrialStatusData()
        {
            // Takes no patient or ID filter; the whole trial status list is returned.
            return ediBulkExporter.GetDeviceTrialStatusData();
        }


        public static IList<DeviceStatusDT> GetDeviceStatusData()
        {
            // Like the trial status call, this takes no filter arguments.
            return ediBulkExporter.GetDeviceStatusData();
        }
        #endregion
    }
}
