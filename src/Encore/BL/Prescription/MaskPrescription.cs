/*
 * Loads, validates and stores a patient's current mask prescription held in Data. The load and
 * save flow matches the humidifier prescription, with the saving user's name passed along to the
 * store.
 */
using System.Threading;
using Encore.BL.Interface.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Prescription
{
    public class MaskPrescription : IMaskPrescription
    {
        /// <summary>
        /// Resolved once per instance and shared by loading and saving.
        /// </summary>
        private readonly IPrescriptionDataAccess _prescriptionDataAccess = (IPrescriptionDataAccess)DIContext.GetObject("PrescriptionDataAccess");

        public MaskPrescriptionData Data { get; set; } = new MaskPrescriptionData();

        public ValidationResults ValidationResults
        {
            // Requires a patient of the signed-in user's company and a mask among the active list
            // items, checked afresh on each read.
            get { return PrescriptionRules.ValidateItem(Data.PatientID, Data.MaskId, ListTypes.MaskList, "errMaskRequired"); }
        }

        public void LoadByPatientID(int patientID)
        {
            // With no current prescription, Data starts over holding only the patient id.
            Data = _prescriptionDataAccess.GetCurrentMaskPrescription(patientID) ?? new MaskPrescriptionData { PatientID = patientID };
        }

        public ValidationResults Save(string userName = null)
        {
            ValidationResults results = ValidationResults;
            if (results.IsValid)
            {
                // Without an explicit user name, the current thread principal's name is used; with
                // no principal, null is passed.
                _prescriptionDataAccess.SaveMaskPrescription(Data, userName ?? Thread.CurrentPrincipal?.Identity.Name);
            }
            return results;
        }
    }
}
