using Encore.DataContainers.Prescription;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Interface.Prescription
{
    /// <summary>
    /// A patient's mask prescription. Unlike the humidifier one, its Save records an interaction,
    /// so a caller acting for another user passes that user's name.
    /// </summary>
    public interface IMaskPrescription
    {
        /// <summary>The prescription loaded or given; an empty one (ID 0) when there is none.</summary>
        MaskPrescriptionData Data { get; set; }

        /// <summary>The broken rules: a patient of the company and an active mask of its list.</summary>
        ValidationResults ValidationResults { get; }

        /// <summary>Loads the patient's current mask prescription.</summary>
        void LoadByPatientID(int patientID);

        /// <summary>
        /// Stores the prescription as the patient's current one when it keeps the rules, recording the save as an
        /// interaction of the patient by the user named (the signed-in user when null).
        /// </summary>
        ValidationResults Save(string userName = null);
    }
}
