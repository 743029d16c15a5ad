using System;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Encore.BL.Interface;
using Encore.BL.Interface.ESS;
using Encore.BL.Interface.FOSQ;
using Encore.BL.Interface.ShortFOSQ;
using Encore.BL.Interface.Prescription;
using Encore.BL.Security;
using Encore.BL.Wrappers;
using Encore.DAL.Interface;
using Encore.Auditor;
using Encore.Exception;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Obtedex.HL7.HL7Encore.DAL.Interface;
using Encore.DataContainers.BusinessUnits;
namespace Encore.BL.Facades
{
    /// <summary>
    /// Static facade over patient data. Most public members check a named permission first and then
    /// delegate. Writes record an audit entry only after the write has returned, and some only when
    /// it succeeded.
    /// </summary>
    public static class PatientManagementFacade
    {
        /// <summary>
        /// Resolved once at type initialization. A failing lookup makes every later use of this
        /// type throw TypeInitializationException.
        /// </summary>
        static IPatientDataAccess _patientDataAccess = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
        static IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");
        static OfficeFacade _officeBO =OfficeFacade.Factory();
        static IListDataAccess _listDataAccess = (IListDataAccess)DIContext.GetObject("ListDataAccess");
        static ListFacade _listBO = ListFacade.Factory();
        static PatientFacade _patientBO = PatientFacade.Factory();
        static OfficeManagement _officeManagement = new OfficeManagement();
        static UserFacade _UserBO = UserFacade.Factory();
        static AppConfigFacade _appConfig = AppConfigFacade.Factory();
        /// <summary>
        /// A ThreadStatic initializer would run only for the first thread, so the instance is
        /// created lazily in the getter below. Each thread then reuses its own instance across
        /// calls.
        /// </summary>
        [ThreadStatic]
        static IDeviceRxBO _deviceRxBO;
        /// <summary>
        /// Always use this property: on a thread that has not touched it, the field is null.
        /// </summary>
        static IDeviceRxBO DeviceRxBO
        {
            get
            {
                if (_deviceRxBO == null)
                {
                    _deviceRxBO = (IDeviceRxBO)DIContext.GetObject("DeviceRxBO");
                }
                return _deviceRxBO;
            }
        }
        static IHL7DataAccess _hl7DataAccess = (IHL7DataAccess)DIContext.GetObject("HL7DataAccess");

        /// <summary>
        /// Both values come back through out parameters from a single lookup by interaction GUID.
        /// </summary>
        public static void GetInteractionOwnerInformation(Guid interactionGuid, out int patientId, out int companyId)
        {
            _patientDataAccess.GetInteractionOwnerInformation(interactionGuid, out patientId, out companyId);
        }

        #region IPatientManagement Members
        /// <summary>
        /// Add30QuestionnaireFOSQ: This method adds a 30 question questionnaire to the database
        /// </summary>
        /// <param name="questionnaire">FOSQData</param>
        /// <param name="validationResults">ValidationResults</param>
        /// <returns>string: result of save</returns>
        public static bool Add30QuestionnaireFOSQ(FOSQData questionnaire, out ValidationResults validationResults)
        {

            // Rejects the call before any business object is resolved or anything is saved.
            if (!SecurityFacade.IsAuthorized("PatientDetail.Questionnaires.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Resolved on each call and given this questionnaire as Data before Save. The returned
            // results decide both the return value and whether an audit entry is written.
            IFOSQ fosqBO = (IFOSQ)DIContext.GetObject("FOSQ");
            fosqBO.Data = questionnaire;
            bool saveResult = false;
            validationResults = fosqBO.Save();
            saveResult = validationResults.IsValid;
            // Audit only after a valid save. Company and office for the entry are re-read from the
            // questionnaire's patient ID.
            if (saveResult)
            {
                AuditBL.LogAudit(UserAction.ViewedPatientFOSQ, PatientManagementFacade.GetPatientCompanyID(questionnaire.PatientID), GetOfficeIDFromPatient(questionnaire.PatientID), 0, questionnaire.PatientID, string.Empty);
            }
            return saveResult;
        }

        /// <summary>
        /// Add10QuestionnaireFOSQ: This method adds a 10 question questionnaire to the database
        /// </summary>
        /// <param name="questionnaire">ShortFOSQData</param>
        /// <param name="validationResults">ValidationResults</param>
        /// <returns>string: result of save</returns>
        public static  bool Add10QuestionnaireFOSQ(ShortFOSQData questionnaire, out ValidationResults validationResults)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Questionnaires.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Same flow as Add30QuestionnaireFOSQ, using the short questionnaire object and its
            // own audit action.
            IShortFOSQ shortfosqBO = (IShortFOSQ)DIContext.GetObject("ShortFOSQ");
            shortfosqBO.Data = questionnaire;
            bool saveResult = false;
            validationResults = shortfosqBO.Save();
            saveResult = validationResults.IsValid;
            if (saveResult)
            {
                AuditBL.LogAudit(UserAction.ViewedPatientSFOSQ, PatientManagementFacade.GetPatientCompanyID(questionnaire.PatientID), GetOfficeIDFromPatient(questionnaire.PatientID), 0, questionnaire.PatientID, string.Empty);
            }
            return saveResult;
        }

        /// <summary>
        /// AddESSQuestionnaire: This method adds an ESS questionnaire to the database
        /// </summary>
        /// <param name="questionnaire">ESSData</param>
        /// <param name="validationResults">ValidationResults</param>
        /// <returns>string: result of save</returns>
        public static bool AddESSQuestionnaire(ESSData questionnaire, out ValidationResults validationResults)
        {

            if (!SecurityFacade.IsAuthorized("PatientDetail.Questionnaires.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Same flow as Add30QuestionnaireFOSQ, using the ESS object and its own audit action.
            IESS essBO = (IESS)DIContext.GetObject("ESS");
            essBO.Data = questionnaire;
            bool saveResult = false;
            validationResults = essBO.Save();
            saveResult = validationResults.IsValid;
            if (saveResult)
            {
                AuditBL.LogAudit(UserAction.ViewedPatientESS, PatientManagementFacade.GetPatientCompanyID(questionnaire.PatientID), GetOfficeIDFromPatient(questionnaire.PatientID), 0, questionnaire.PatientID, string.Empty);
            }
            return saveResult;
        }

        /// <summary>
        /// GetCurrentDevicePrescription: This method fetches the device rx details
        /// </summary>
        /// <param name="patientID">patientID</param>
        /// <returns>DeviceRxData</returns>
        public static DeviceRxData GetCurrentDevicePrescription(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            // Loads into this thread's shared instance. Data reflects that load until the next
            // load on the same thread.
            DeviceRxBO.LoadByPatientID(patientID);

            return DeviceRxBO.Data;
        }

        /// <summary>
        /// GetCurrentMaskPrescription: This method fetches the mask rx details
        /// </summary>
        /// <param name="patientID">patientID</param>
        /// <returns>MaskPrescriptionData</returns>
        public static MaskPrescriptionData GetCurrentMaskPrescription(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            IMaskPrescription maskPrescriptionBO = (IMaskPrescription)DIContext.GetObject("MaskPrescription");
            maskPrescriptionBO.LoadByPatientID(patientID);
            return maskPrescriptionBO.Data;
        }

        /// <summary>
        /// FindPatients: This method finds a list of patients based on the search criteria and search value.
        /// 
        /// If the search filter is DOB or Issue Date the format of the date needs to be validated/changed to
        /// match the database (U.S. style).
        /// </summary>
        /// <param name="searchScope">PatientSearchType</param>
        /// <param name="searchFilter">FilterType</param>
        /// <param name="searchValue">string</param>
        /// <returns>IList<PatientUsage></returns>
        public static IList<PatientUsage> FindPatients(object searchValue, PatientSearchType searchScope, FilterType searchFilter, out IDictionary<PatientSearchType, int> scopeCounts)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            // Only the two date filters are rewritten. Every other filter passes searchValue to
            // the data layer untouched.
            if (searchFilter == FilterType.Birthday || searchFilter == FilterType.IssueDate)
            {
                //Always use the US style date format since the data comes from the database.
                System.Globalization.CultureInfo theCulture = new System.Globalization.CultureInfo(1033, true);
                // Any parse failure is swallowed, and the original value goes to the search as it
                // was given.
                try
                {
                    // Null or blank values skip conversion and are passed on as they are.
                    if (searchValue != null &&
                        !string.IsNullOrEmpty(searchValue.ToString().Trim()))
                    {
                        // Parsed with the thread's current culture and re-rendered with the fixed
                        // culture's general pattern, which also includes a time part. After this
                        // line searchValue is a string even if a DateTime was passed in.
                        searchValue = DateTime.Parse(searchValue.ToString()).ToString(theCulture.DateTimeFormat);
                    }
                }
                catch
                {
                }
            }

            // scopeCounts is always assigned here by the data layer, keyed by search scope.
            return _patientDataAccess.GetPatientList(searchScope, searchFilter, searchValue, out scopeCounts);
        }

        /// <summary>
        /// GetPatientDemographics: This method fetches the demographcis of a given patient.
        /// </summary>
        /// <param name="patientID">int</param>
        /// <returns>PatientDemographics</returns>
        public static PatientDemographics GetPatientDemographics(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return _patientBO.GetPatientDemographics(patientID);
        }

        /// <summary>
        /// GetPatientSummary: This method fetches the patient summary values
        /// </summary>
        /// <param name="patientID">int</param>
        /// <returns>PatientDemographics</returns>
        public static PatientDemographics GetPatientSummary(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return _patientBO.GetPatientSummary(patientID);
        }

        /// <summary>
        /// GetPrimaryCarePhysicianList: This method grabs a list of primary care providers
        /// </summary>
        /// <returns>List<EncoreListItem></returns>
        /// 
        public static IList<EncoreListItem> GetPrimaryCarePhysicianList()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Returns the same Clinician list as GetSleepDoctorsList.
            return _listDataAccess.GetActiveListItems(ListTypes.Clinician);
        }

        /// <summary>
        /// GetSleepDoctorsList: This method grabs a list of Sleep Doctors
        /// </summary>
        /// <returns>List<EncoreListItem></returns>
        /// 
        public static IList<EncoreListItem> GetSleepDoctorsList()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _listDataAccess.GetActiveListItems(ListTypes.Clinician);
        }

        /// <summary>
        /// GetSleepLabsList: This method grabs a list of Sleep Labs
        /// </summary>
        /// <returns>List<EncoreListItem></returns>
        /// 
        public static IList<EncoreListItem> GetSleepLabsList()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _listDataAccess.GetActiveListItems(ListTypes.SleepLab);
        }

        /// <summary>
        /// GetClinicianList: This method grabs a list of DME Clinicians
        /// </summary>
        /// <returns>List<EncoreListItem></returns>
        /// 
        public static IList<GenericListItem> GetCliniciansList(string clinicianFullNameTemplate)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The name template is passed through unchanged.
            return _listBO.GetDMEClinicians(clinicianFullNameTemplate);
        }

        /// <summary>
        /// GetDMEOfficessList: This method grabs a list of DME offices
        /// </summary>
        /// <returns>List<Office></returns>
        /// 
        public static List<Office> GetDMEOfficesList()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Only active offices of the DME type are returned.
            return _officeBO.GetOffices(OfficeTypes.DME, OfficeFacade.OfficeStateFilter.Active);
        }

        /// <summary>
        /// GetInsuranceProvidersList: This method grabs a list of IsuranceProviders
        /// </summary>
        /// <returns>List<EncoreListItem></returns>
        /// 
        public static  IList<EncoreListItem> GetInsuranceProvidersList()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _listDataAccess.GetActiveListItems(ListTypes.InsuranceProvider);
        }

        /// <summary>
        /// GetOfficeInfo: This method grabs office info for a given office ID.
        /// </summary>
        /// <param name="officeId"></param>
        /// <returns>Office</returns>
        /// 
        public static Office GetOfficeInfo(int officeId)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _officeManagement.GetOfficeInfo(officeId);
        }

        /// <summary>
        /// GetOfficeforUser: This method grabs office info for a given user name.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Office</returns>
        /// 
        public static Office GetOfficeforUser(string userName)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _officeBO.GetOfficeInfo(userName);
        }

        public static int GetClinicianforUser(string userName)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _UserBO.GetClinicianIDByUser(userName);
        }

        public static Person GetPersonByUserId(int userId)
        {
            // Needs the Edit permission, unlike the lookups above, which need View.
            if (!SecurityFacade.IsAuthorized("PatientDetail.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _UserBO.GetPersonByUserId(userId);
        }

        /// <summary>
        /// SavePatient: This method saves the patient and their custom settings.
        /// </summary>
        /// <param name="patient">Patient</param>
        /// <param name="patientSettings">EntitySettings</param>
        /// <param name="validationResults">ValidationResults</param>
        /// <returns>bool: result of save</returns>
        public static bool SavePatient(Patient patient, EntitySettings patientSettings, out ValidationResults validationResults)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The audit entry is written only when AddPatient reports success. patient.PatientID
            // is read after AddPatient returns.
            bool retVal = _patientBO.AddPatient(patient, patientSettings, out validationResults);
            if (retVal)
            {
                AuditBL.LogAudit(UserAction.AdministrationPatientAdded, PatientManagementFacade.GetPatientCompanyID(patient.PatientID), GetOfficeIDFromPatient(patient.PatientID), 0, patient.PatientID, string.Empty);
            }
            return retVal;
        }

        /// <summary>
        /// SetPatientPhoto: This method sets the photo for a patient
        /// </summary>
        /// <param name="patientId">int</param>
        /// <param name="photo">byte[]</param>
        /// <returns>void</returns>
        public static void SetPatientPhoto(int patientId, byte[] photo)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The audit entry is written once SetPatientPhoto returns. If it throws, nothing is
            // audited.
            _patientBO.SetPatientPhoto(patientId, photo);
            AuditBL.LogAudit(UserAction.AdministrationPatientEdited, PatientManagementFacade.GetPatientCompanyID(patientId), GetOfficeIDFromPatient(patientId), 0, patientId, string.Empty);
        }

        /// <summary>
        /// GetPatientPhoto: This method fetches the photo for a patient
        /// </summary>
        /// <param name="patientId">int</param>
        /// <returns>Object: image to be shown</returns>
        public static object GetPatientPhoto(int patientId)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientBO.GetPatientPhoto(patientId);
        }

        /// <summary>
        /// UpdatePatient: This method updates the patient and their custom settings.
        /// </summary>
        /// <param name="patient">Patient</param>
        /// <param name="patientSettings">EntitySettings</param>
        /// <param name="validationResults">ValidationResults</param>
        /// <returns>bool: result of save</returns>
        public static bool UpdatePatient(Patient patient, EntitySettings patientSettings, int sleepDocID, int pcpID, int clinicianID, out ValidationResults validationResults)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            bool retVal;
            // A new PatientManager is used for each update instead of _patientBO. The three extra
            // IDs are passed through unchanged.
            PatientManager pm = new PatientManager();
            retVal = pm.UpdatePatient(patient, patientSettings, sleepDocID, pcpID, clinicianID, out validationResults);
            if (retVal)
            {
                AuditBL.LogAudit(UserAction.AdministrationPatientEdited, PatientManagementFacade.GetPatientCompanyID(patient.PatientID), GetOfficeIDFromPatient(patient.PatientID), 0, patient.PatientID, string.Empty);
            }
            return retVal;
        }

        /// <summary>
        /// GetEntitySettings: This method gets the settings for the patient
        /// </summary>
        /// <param name="patientID">int</param>
        /// <returns>EntitySettings: the setting for the passed in patient</returns>
        public static EntitySettings GetEntitySettings(int patientID)
        {
            EntitySettings entitySettings = new EntitySettings();
            // 0 means a patient that has not been saved yet, so settings come from the caregiver
            // level for the current user. This branch requires the current principal to be an
            // EncorePrincipal; otherwise principal is null and the call throws
            // NullReferenceException.
            if (patientID == 0)
            {
                // Adding a new patient, use settings at the caregiver level.
                EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
                entitySettings = _appConfig.GetEntitySettings(EntitySettingDefinitions.GetAllSettingDefinitions(), EntityHierarchyLevel.Caregiver, principal.EncoreIdentity.UserId, false);
            }
            else
            {
                // Existing patient: settings are read at the patient level for that ID.
                entitySettings = _appConfig.GetEntitySettings(EntitySettingDefinitions.GetAllSettingDefinitions(), EntityHierarchyLevel.Patient, patientID, false);
            }
            return entitySettings;
        }

        /// <summary>
        /// GetPatientDetails: This method grabs the patient info to edit
        /// </summary>
        /// <param name="patientID"></param>
        /// <returns>Patient</returns>
        public static Patient GetPatientDetails(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // No user name is passed here, whereas GetPatientNameById passes the current
            // identity's name.
            return _patientBO.GetPatientDetail(patientID, null);
        }

        /// <summary>
        /// GetPatientIDByFacilityID: This method fetches the patient if from the facility id.
        /// </summary>
        /// <param name="patientUUID"></param>
        /// <returns></returns>
        public static int GetPatientIDByFacilityID(string patientUUID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _patientBO.GetPatientIDByPatientUUID(patientUUID);
        }

        /// <summary>
        /// ActivatePatient: This method activates a specific patient
        /// </summary>
        /// <param name="patientId"></param>
        public static void ActivatePatient(int patientId)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Audited only if ActivatePatient returns without throwing.
            _patientBO.ActivatePatient(patientId);
            AuditBL.LogAudit(UserAction.AdministrationPatientActivated, PatientManagementFacade.GetPatientCompanyID(patientId), GetOfficeIDFromPatient(patientId), 0, patientId, string.Empty);
        }

        /// <summary>
        /// DeactivatePatient: This method inactivates a specific patient
        /// </summary>
        /// <param name="patientId"></param>
        public static void DeactivatePatient(int patientId)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Audited only if InactivatePatient returns without throwing.
            _patientBO.InactivatePatient(patientId);
            AuditBL.LogAudit(UserAction.AdministrationPatientInactivated, PatientManagementFacade.GetPatientCompanyID(patientId), GetOfficeIDFromPatient(patientId), 0, patientId, string.Empty);
        }

        /// <summary>
        /// GetPatientIdByGuid: This method gets the patient id from the server, given a guid.
        /// </summary>
        /// <param name="patientGuid"></param>
        /// <returns></returns>
        public static int GetPatientIdByGuid(Guid patientGuid)
        {
            return _patientDataAccess.GetPatientIDByGuid(patientGuid);
        }

        /// <summary>
        /// GetPatientNameByGuid: This method gets the patient name from the server, given a guid.
        /// </summary>
        /// <param name="patientGuid"></param>
        /// <returns></returns>
        public static string GetPatientNameByGuid(Guid patientGuid)
        {
            // Two lookups: first GUID to ID, then ID to name. The GUID must resolve to an existing
            // patient for the name lookup to succeed.
            return GetPatientNameById(_patientDataAccess.GetPatientIDByGuid(patientGuid));
        }

        /// <summary>
        /// GetPatientNameById: This method gets the patient name from the server, given the patient id.
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static string GetPatientNameById(int patientId)
        {
            string currentUser = Thread.CurrentPrincipal.Identity.Name;
            // The current identity's name is passed with the lookup. The result must not be null,
            // or the next line throws.
            Patient patient = _patientDataAccess.GetPatientDetail(patientId, currentUser);

            // The template joins first and last name with a single space.
            return patient.AssociatedPerson.GetFullName("%FirstName% %LastName%");
        }

        /// <summary>
        /// GetPatientUUIDByPatientId: This method gets the patient UUID using the patient Id
        /// </summary>
        /// <param name="patientId"></param>
        public static string GetPatientUUIDByPatientId(int patientId)
        {
            return PatientFacade.Factory().GetPatientUUIDByPatientId(patientId);
        }

        /// <summary>
        /// AddNote: This method adds a note to the database
        /// </summary>
        /// <param name="note"></param>
        public static ValidationResults AddNote(Note note)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Notes.Edit"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Audited only when validation passes, so a rejected note leaves no audit entry.
            ValidationResults results = _patientBO.AddNoteWithValidation(note);
            if (results.IsValid)
            {
                AuditBL.LogAudit(UserAction.AdministrationPatientNoteCreated, PatientManagementFacade.GetPatientCompanyID(note.PatientId), GetOfficeIDFromPatient(note.PatientId), 0, note.PatientId, string.Empty);
            }
            return results;
        }

        /// <summary>
        /// GetNotes: This method gets all notes for patient
        /// </summary>
        /// <param name="patientID"></param>
        public static IList<Note> GetNotes(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Notes"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _patientBO.GetNotes(patientID);

        }

        /// <summary> 
        /// AuditPatientViewed
        /// Records an entry of the patient being viewed
        /// </summary>
        /// <param name="patientID"></param>
        public static void AuditPatientViewed(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            // Writes only the audit entry. The only reads are the company and office IDs that the
            // entry needs.
            AuditBL.LogAudit(UserAction.ViewedPatientMonthly, PatientManagementFacade.GetPatientCompanyID(patientID), GetOfficeIDFromPatient(patientID), 0, patientID, string.Empty);
        }

        /// <summary>
        /// SystemHasHL7Enabled: Does the system have HL7 enabled?
        /// </summary>
        /// <returns>bool: true if system has HL7 enabled false if not</returns>
        public static bool SystemHasHL7Enabled()
        {

            // If the identity is not an EncoreIdentity, company 0 is used for the settings lookup.
            EncoreIdentity eIdentity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int companyID = 0;

            if (eIdentity != null)
            {
                companyID = eIdentity.CompanyId;
            }

            return _hl7DataAccess.GetHL7Settings(companyID).HL7Enabled;
        }

        /// <summary>
        /// GetOfficeIDFromPatient: This method gets the OfficeID a patient belongs to by person id
        /// </summary>
        /// <param name="patientID"></param>
        /// <returns></returns>
        public static int GetOfficeIDFromPatient(int patientID)
        {
            // The patient ID is passed where the call takes a person ID. Every audit entry in this
            // class takes its office from this method.
            return _officeDataAccess.GetOfficeIdByPersonId(patientID);
        }

        /// <summary>
        /// IsPatientStuckInAutoIQTrial: This method determines whether the patient is stuck in an Auto-IQ trial
        /// </summary>
        /// <param name="patientID"></param>
        /// <returns>bool</returns>
        public static bool IsPatientStuckInAutoIQTrial(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return _patientBO.IsPatientStuckInAutoIQTrial(patientID);
        }

        /// <summary>
        /// GetPatientCompanyID: This method gets the companyid a patient belongs to
        /// </summary>
        /// <param name="patientID"></param>
        /// <returns></returns>
        public static int GetPatientCompanyID(int patientID)
        {
            // Every audit entry in this class takes its company from this lookup, so each audited
            // write costs this read as well.
            return _patientDataAccess.GetPatientCompanyId(patientID);
        }
        #endregion
    }
}
