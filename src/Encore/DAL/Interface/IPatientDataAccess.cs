using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.People;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of patients, their notes, contacts, questionnaires and interactions.
    /// </summary>
    public interface IPatientDataAccess
    {
        #region Patients

        /// <summary>Stores a new patient of the company with its person and a new guid; sets its id.</summary>
        void AddPatient(Patient patient, int companyId);

        /// <summary>Stores the changes of a patient and its person.</summary>
        void UpdatePatient(Patient patient);

        /// <summary>
        /// Takes only the id and the flag; other changes go through UpdatePatient.
        /// </summary>
        void SetPatientActive(int patientId, bool active);

        /// <summary>
        /// The photo is set through its own call, not through the Patient passed to UpdatePatient.
        /// </summary>
        void SetPatientPhoto(int patientId, byte[] photo);

        /// <summary>
        /// Raw photo bytes as SetPatientPhoto stored them.
        /// </summary>
        byte[] GetPatientPhoto(int patientId);

        /// <summary>A patient of the user's company; null when there is none.</summary>
        Patient GetPatientDetail(int patientId, string userName);

        /// <summary>
        /// Takes no user name, unlike GetPatientDetail, which limits the patient to the user's
        /// company.
        /// </summary>
        PatientDemographics GetPatientDemographics(int patientId);

        /// <summary>
        /// Facility IDs are looked up within one company (GetPatientIDByFacilityID), so this gives
        /// the company such a lookup needs.
        /// </summary>
        int GetPatientCompanyId(int patientID);

        /// <summary>The patient with the guid; 0 when there is none.</summary>
        int GetPatientIDByGuid(Guid patientGuid);

        /// <summary>The company's patient with the facility ID (patient UUID); 0 when there is none.</summary>
        int GetPatientIDByFacilityID(string facilityPatientId, int companyId);

        /// <summary>
        /// The patients the signed-in user sees in the scope whose filtered field matches the value,
        /// with the count of matches in each scope.
        /// </summary>
        IList<PatientUsage> GetPatientList(PatientSearchType searchScope, FilterType searchFilter, object searchValue,
            out IDictionary<PatientSearchType, int> scopeCounts);

        /// <summary>True when the patient's auto bi-level (AutoIQ) trial started longer ago than a trial lasts and is still on.</summary>
        bool IsPatientStuckInAutoIQTrial(int patientId);

        /// <summary>The status of the latest EDI job that imported the patient; null when none did.</summary>
        Encore.EDI.DataContainers.EDIJobStatus? GetEDIStatusByPatientID(int patientId);

        /// <summary>Whether the patient's bi-level trial is forced on and since when, and whether the auto bi-level trial is on (null: never set).</summary>
        void GetPatientBiLevelTrialStatuses(int patientID, out bool forceBLTrial, out DateTime forceStartDate, out bool? autoBLTrial);

        /// <summary>The serial number of the device of the patient's last download; null when there is none.</summary>
        string GetLastDeviceSNByPatient(int patientId);

        /// <summary>
        /// Either bound of the range may be null; the percent is a float.
        /// </summary>
        void SetBest30Compliance(int patientId, DateTime? start, DateTime? end, float percent);

        #endregion

        #region Clinicians

        /// <summary>The patients a clinician is assigned, in the state asked for.</summary>
        IList<PatientBrief> GetPatientBriefByClinician(int clinicianId, PatientBriefFilterType filter);

        /// <summary>
        /// Needs the clinician the patient leaves as well as the one it goes to.
        /// </summary>
        void TransferPatient(int patientID, int originalClinician, int newClinician);

        #endregion

        #region Notes, contacts, questionnaires and interactions

        /// <summary>
        /// No patient id is passed; the note itself names its patient.
        /// </summary>
        void AddNote(Note note);

        IList<Note> GetNotes(int patientId);

        /// <summary>
        /// No patient id is passed; the contact itself names its patient.
        /// </summary>
        void AddContact(ContactData contact);

        IList<ContactData> GetContacts(int patientId);

        /// <summary>Stores a scored questionnaire of a type (FOSQ, ShortFOSQ, ESS) and sets its id.</summary>
        void AddQuestionnaire(QuestionnaireData questionnaire, string questionnaireType);

        /// <summary>
        /// By patient id. GetInteractionOwnerInformation goes the other way, from an interaction
        /// guid to its patient and company.
        /// </summary>
        IList<InteractionData> GetInteractionReportsByPatient(int patientID);

        /// <summary>The patient and company of an interaction; 0 and 0 when there is none.</summary>
        void GetInteractionOwnerInformation(Guid interactionGuid, out int patientId, out int companyId);

        #endregion
    }
}
