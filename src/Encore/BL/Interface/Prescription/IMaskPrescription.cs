using Encore.DataContainers.Prescription;

namespace Encore.BL.Interface.Prescription
{
    /// <summary>
    /// The business object of a patient's mask prescription.
    /// </summary>
    public interface IMaskPrescription
    {
        /// <summary>The prescription loaded; an empty one (ID 0) when there is none.</summary>
        MaskPrescriptionData Data { get; }

        /// <summary>Loads the patient's current mask prescription.</summary>
        void LoadByPatientID(int patientID);
    }
}
