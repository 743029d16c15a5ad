using Encore.DataContainers.Prescription;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Interface.Prescription
{
    /// <summary>
    /// A patient's humidifier prescription, loaded by patient and checked before Save stores it as
    /// current.
    /// </summary>
    public interface IHumidifierPrescription
    {
        /// <summary>The prescription loaded or given; an empty one (ID 0) when there is none.</summary>
        HumidifierPrescriptionData Data { get; set; }

        /// <summary>The broken rules: a patient of the company and an active humidifier of its list.</summary>
        ValidationResults ValidationResults { get; }

        /// <summary>Loads the patient's current humidifier prescription.</summary>
        void LoadByPatientID(int patientID);

        /// <summary>Stores the prescription as the patient's current one when it keeps the rules.</summary>
        ValidationResults Save();
    }
}
