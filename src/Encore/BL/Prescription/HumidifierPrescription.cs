/*
 * Loads, validates and stores a patient's current humidifier prescription held in Data.
 * LoadByPatientID replaces Data with the stored prescription, or with a new one carrying only the
 * patient id, and Save writes Data only when the patient and humidifier rules pass, returning the
 * results.
 */
using Encore.BL.Interface.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Prescription
{
    public class HumidifierPrescription : IHumidifierPrescription
    {
        /// <summary>
        /// Resolved once per instance and shared by loading and saving.
        /// </summary>
        private readonly IPrescriptionDataAccess _prescriptionDataAccess = (IPrescriptionDataAccess)DIContext.GetObject("PrescriptionDataAccess");

        public HumidifierPrescriptionData Data { get; set; } = new HumidifierPrescriptionData();

        public ValidationResults ValidationResults
        {
            // Requires a patient of the signed-in user's company and a humidifier among the active
            // list items; the result is recomputed on each read.
            get { return PrescriptionRules.ValidateItem(Data.PatientID, Data.HumidifierId, ListTypes.HumidifierList, "errHumidifierRequired"); }
        }

        public void LoadByPatientID(int patientID)
        {
            // With no current prescription, Data keeps only the patient id and its humidifier
            // stays at the container's default value.
            Data = _prescriptionDataAccess.GetCurrentHumidifierPrescription(patientID) ?? new HumidifierPrescriptionData { PatientID = patientID };
        }

        public ValidationResults Save()
        {
            ValidationResults results = ValidationResults;
            if (results.IsValid)
            {
                // Reached only when no rule is broken; otherwise the broken rules are returned and
                // nothing is stored.
                _prescriptionDataAccess.SaveHumidifierPrescription(Data);
            }
            return results;
        }
    }
}
