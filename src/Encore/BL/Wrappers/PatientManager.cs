using Encore.BL.Facades;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Wrappers
{
    public class PatientManager
    {
        /// <summary>
        /// Stores the changes of a patient, its sleep doctor, primary care physician and clinician (0: none)
        /// and its settings when all keep the rules.
        /// </summary>
        public bool UpdatePatient(Patient patient, EntitySettings patientSettings, int sleepDocID, int pcpID, int clinicianID,
            out ValidationResults validationResults)
        {
            // An ID of 0 or below is stored as -1. SleepDoctor and PrimaryCarePhysician must not
            // be null.
            patient.SleepDoctor.AssociatedPerson.Id = sleepDocID > 0 ? sleepDocID : -1;
            patient.PrimaryCarePhysician.AssociatedPerson.Id = pcpID > 0 ? pcpID : -1;
            // The clinician ID is copied as given, with no -1 mapping.
            patient.ClinicianId = clinicianID;
            // The patient is changed before validation, so a caller's patient carries the new IDs
            // even when false is returned.
            validationResults = PatientFacade.Factory().ValidatePatient(patient, patientSettings);
            if (!validationResults.IsValid)
            {
                return false;
            }
            ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).UpdatePatient(patient);
            // Runs only after the patient is stored.
            PatientFacade.SavePatientSettings(patient.PatientID, patientSettings);
            return true;
        }
    }
}
