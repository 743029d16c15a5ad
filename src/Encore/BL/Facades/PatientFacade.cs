using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Facades
{
    /// <summary>
    /// The business object of patients: adding them, reading them, their notes and contacts.
    /// </summary>
    public class PatientFacade
    {
        #region Fields

        /// <summary>
        /// Compared with string.Length: 2000 characters pass, 2001 fail.
        /// </summary>
        private const int NoteMaximumLength = 2000;

        private readonly IPatientDataAccess _patientDataAccess = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");

        /// <summary>
        /// Fetched on every access, so it reflects the identity current at that moment.
        /// </summary>
        private static SecurityBase Security
        {
            get { return SecurityFactory.GetSecurityBaseInstance(); }
        }

        #endregion

        public static PatientFacade Factory()
        {
            return new PatientFacade();
        }

        #region Patients

        /// <summary>Stores a new patient of the signed-in user's company with its settings when all keep the rules; sets its id.</summary>
        public bool AddPatient(Patient patient, EntitySettings patientSettings, out ValidationResults validationResults)
        {
            // Nothing is written unless every rule holds; on failure the patient and settings stay
            // unstored.
            validationResults = ValidatePatient(patient, patientSettings);
            if (!validationResults.IsValid)
            {
                return false;
            }
            // Must come before the settings are saved. The summary says this call sets the
            // patient's id, and SavePatientSettings reads PatientID.
            _patientDataAccess.AddPatient(patient, Security.CurrentUserCompanyID);
            SavePatientSettings(patient.PatientID, patientSettings);
            return true;
        }

        /// <summary>
        /// The rules of a patient: a first and a last name, a birth date not in the future, an office of the
        /// signed-in user's company, a facility ID no other patient of the company has, and valid settings.
        /// </summary>
        internal ValidationResults ValidatePatient(Patient patient, EntitySettings patientSettings)
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(patient.FirstName))
            {
                results.AddResult(new ValidationResult("errPatientFirstNameRequired", patient, "errPatientFirstNameRequired", null, null));
            }
            if (string.IsNullOrWhiteSpace(patient.LastName))
            {
                results.AddResult(new ValidationResult("errPatientLastNameRequired", patient, "errPatientLastNameRequired", null, null));
            }
            // MinValue counts as unset. A birth date of today passes; tomorrow fails, judged by
            // the server's local date.
            if (patient.BirthDate == DateTime.MinValue || patient.BirthDate > DateTime.Today)
            {
                results.AddResult(new ValidationResult("errPatientBirthDateInvalid", patient.BirthDate, "errPatientBirthDateInvalid", null, null));
            }
            // patient.Office must not be null. An office of another company is rejected the same
            // way as a missing one.
            OfficeDetail office = ((IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess")).GetOfficeDetail(patient.Office.Id);
            if (office == null || office.CompanyId != Security.CurrentUserCompanyID)
            {
                results.AddResult(new ValidationResult("errOfficeRequired", patient, "errOfficeRequired", null, null));
            }
            if (!string.IsNullOrWhiteSpace(patient.FacilityPatientID))
            {
                int samePatient = _patientDataAccess.GetPatientIDByFacilityID(patient.FacilityPatientID, Security.CurrentUserCompanyID);
                // 0 means no patient has that facility ID. A match on the patient's own id is
                // allowed, so re-validating an existing patient with its unchanged facility ID
                // passes.
                if (samePatient != 0 && samePatient != patient.PatientID)
                {
                    results.AddResult(new ValidationResult("errFacilityPatientIDExists", patient.FacilityPatientID, "errFacilityPatientIDExists", null, null));
                }
            }
            // The settings errors are merged with the patient's, so the caller gets every failure
            // at once.
            results.AddAllResults(((IEntitySettingsValidator)DIContext.GetObject("EntitySettingsValidator")).Validate(patientSettings));
            return results;
        }

        internal static void SavePatientSettings(int patientId, EntitySettings patientSettings)
        {
            // No settings means nothing is saved, and AddPatient still succeeds.
            if (patientSettings == null)
            {
                return;
            }
            // Only patient-level settings take the new id; settings of other levels keep theirs,
            // but the whole set is saved.
            foreach (EntitySetting setting in patientSettings.Where(s => s.Level == EntityHierarchyLevel.Patient))
            {
                setting.EntityId = patientId;
            }
            AppConfigFacade.Factory().SaveEntitySettings(patientSettings);
        }

        /// <summary>A patient of the user's company (the signed-in user when null); null when there is none.</summary>
        public Patient GetPatientDetail(int patientId, string userName)
        {
            // A null user name means the signed-in user's name is used.
            return _patientDataAccess.GetPatientDetail(patientId, userName ?? Security.CurrentIdentity.Name);
        }

        /// <summary>The patient's demographics with the start-of-day hour in effect for the patient.</summary>
        public PatientDemographics GetPatientDemographics(int patientID)
        {
            PatientDemographics demographics = _patientDataAccess.GetPatientDemographics(patientID);
            if (demographics != null)
            {
                // Single throws unless exactly one setting comes back for the definition.
                demographics.StartOfDayHour = AppConfigFacade.Factory().GetEntitySettings(new[] { EntitySettingDefinitions.PatientStartOfDayHour },
                    EntityHierarchyLevel.Patient, patientID).Single().GetValue<int>();
            }
            return demographics;
        }

        /// <summary>What the patient summary shows: the patient's demographics.</summary>
        public PatientDemographics GetPatientSummary(int patientID)
        {
            return GetPatientDemographics(patientID);
        }

        public void SetPatientPhoto(int patientId, byte[] photo)
        {
            _patientDataAccess.SetPatientPhoto(patientId, photo);
        }

        /// <summary>The photo's bytes; null when the patient has none.</summary>
        public object GetPatientPhoto(int patientId)
        {
            return _patientDataAccess.GetPatientPhoto(patientId);
        }

        public void ActivatePatient(int patientId)
        {
            _patientDataAccess.SetPatientActive(patientId, true);
        }

        public void InactivatePatient(int patientId)
        {
            _patientDataAccess.SetPatientActive(patientId, false);
        }

        /// <summary>The signed-in user's company's patient with the facility ID (patient UUID); 0 when there is none.</summary>
        public int GetPatientIDByPatientUUID(string patientUUID)
        {
            return _patientDataAccess.GetPatientIDByFacilityID(patientUUID, Security.CurrentUserCompanyID);
        }

        /// <summary>The patient with the guid; 0 when there is none.</summary>
        public int GetPatientIDByGuid(Guid patientGuid)
        {
            return _patientDataAccess.GetPatientIDByGuid(patientGuid);
        }

        /// <summary>The patient's sleep doctor (an empty one when none is set); null for a patient outside the signed-in user's company.</summary>
        public Physician GetSleepDoctorByPatientId(int patientId)
        {
            Patient patient = GetPatientDetail(patientId, null);
            return patient != null ? patient.SleepDoctor : null;
        }

        public int GetPatientStartOfDayHour(int patientId)
        {
            return BL.DataParsing.DataStore.GetStartOfDayHour(patientId);
        }

        /// <summary>The status of the latest EDI job that imported the patient; Complete when none did.</summary>
        public Encore.EDI.DataContainers.EDIJobStatus GetEDIStatusByPatientID(int patientId)
        {
            // A null status, meaning no EDI job imported the patient, maps to Complete.
            return _patientDataAccess.GetEDIStatusByPatientID(patientId) ?? Encore.EDI.DataContainers.EDIJobStatus.Complete;
        }

        /// <summary>The patient's facility ID (patient UUID); null when it has none.</summary>
        public string GetPatientUUIDByPatientId(int patientId)
        {
            PatientDemographics demographics = _patientDataAccess.GetPatientDemographics(patientId);
            // Null both when the patient is unknown and when it has no facility ID.
            return demographics != null ? demographics.FacilityPatientID : null;
        }

        /// <summary>The patient of an interaction; 0 when there is none.</summary>
        public int GetPatientIDByInteractionID(int interactionID)
        {
            return ((ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess")).GetPatientIDByInteraction(interactionID);
        }

        /// <summary>
        /// What the user may do with the patient's records: none for a patient outside the user's company,
        /// else edit when a role of the user holds PatientDetail.Edit, view when one holds PatientDetail.View.
        /// </summary>
        public AccessLevelTypes GetUserAccessLevelByPatientID(string userName, int patientID)
        {
            // The company check comes first. A patient the user cannot see yields None whatever
            // the roles.
            if (_patientDataAccess.GetPatientDetail(patientID, userName) == null)
            {
                return AccessLevelTypes.None;
            }
            IList<EncoreRoleType> roles = ((IUserDataAccess)DIContext.GetObject("UserDataAccess")).GetUserRoles(userName);
            ISecurityDataAccess securityDataAccess = (ISecurityDataAccess)DIContext.GetObject("SecurityDataAccess");
            // Edit is checked first, so a user whose roles hold both contexts gets Edit.
            return securityDataAccess.RolesHoldContext(roles, "PatientDetail.Edit") ? AccessLevelTypes.Edit
                : securityDataAccess.RolesHoldContext(roles, "PatientDetail.View") ? AccessLevelTypes.View : AccessLevelTypes.None;
        }

        public bool IsPatientStuckInAutoIQTrial(int patientID)
        {
            return _patientDataAccess.IsPatientStuckInAutoIQTrial(patientID);
        }

        #endregion

        #region Notes and contacts

        /// <summary>Stores a note of the signed-in user when it has a text of at most 2000 characters.</summary>
        public ValidationResults AddNoteWithValidation(Note note)
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(note.Text))
            {
                results.AddResult(new ValidationResult("errNoteTextRequired", note, "errNoteTextRequired", null, null));
            }
            else if (note.Text.Length > NoteMaximumLength)
            {
                results.AddResult(new ValidationResult("errNoteTooLong", note, "errNoteTooLong", null, null));
            }
            if (results.IsValid)
            {
                // Author and time are always set here, overwriting whatever the caller supplied.
                // The time is stored in UTC.
                note.CreatedBy = Security.CurrentIdentity.Name;
                note.Created = DateTime.UtcNow;
                _patientDataAccess.AddNote(note);
            }
            return results;
        }

        /// <summary>The patient's notes, newest first.</summary>
        public IList<Note> GetNotes(int patientID)
        {
            return _patientDataAccess.GetNotes(patientID);
        }

        /// <summary>
        /// Stores a contact of the signed-in user when its type and reason are active items of the company's
        /// lists and its date is not in the future.
        /// </summary>
        public ValidationResults AddContactWithValidation(ContactData contact)
        {
            ValidationResults results = new ValidationResults();
            IListDataAccess lists = (IListDataAccess)DIContext.GetObject("ListDataAccess");
            // Only active items count; an inactive or unknown type id is rejected.
            if (!lists.GetActiveListItems(ListTypes.CommunicationType).Any(i => i.DataID == contact.ContactTypeId))
            {
                results.AddResult(new ValidationResult("errContactTypeInvalid", contact.ContactTypeId, "errContactTypeInvalid", null, null));
            }
            if (!lists.GetActiveListItems(ListTypes.CommunicationReason).Any(i => i.DataID == contact.ContactReasonId))
            {
                results.AddResult(new ValidationResult("errContactReasonInvalid", contact.ContactReasonId, "errContactReasonInvalid", null, null));
            }
            // Compared with the current UTC time, so a date ahead of UTC is rejected. MinValue
            // counts as unset.
            if (contact.ContactDate == DateTime.MinValue || contact.ContactDate > DateTime.UtcNow)
            {
                results.AddResult(new ValidationResult("errContactDateInvalid", contact.ContactDate, "errContactDateInvalid", null, null));
            }
            if (results.IsValid)
            {
                // The contact's author is always the signed-in user, whatever the caller set.
                contact.ContactedBy = Security.CurrentIdentity.Name;
                _patientDataAccess.AddContact(contact);
            }
            return results;
        }

        /// <summary>The patient's contacts, newest first.</summary>
        public IList<ContactData> GetContactsByPatient(int patientId)
        {
            return _patientDataAccess.GetContacts(patientId);
        }

        #endregion
    }
}
