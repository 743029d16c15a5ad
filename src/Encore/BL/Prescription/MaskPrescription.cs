using Encore.BL.Interface.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers.Prescription;
using Encore.DI;

namespace Encore.BL.Prescription
{
    /// <summary>
    /// The business object of a patient's mask prescription.
    /// </summary>
    public class MaskPrescription : IMaskPrescription
    {
        private readonly IPrescriptionDataAccess _prescriptionDataAccess = (IPrescriptionDataAccess)DIContext.GetObject("PrescriptionDataAccess");

        public MaskPrescriptionData Data { get; private set; } = new MaskPrescriptionData();

        public void LoadByPatientID(int patientID)
        {
            Data = _prescriptionDataAccess.GetCurrentMaskPrescription(patientID) ?? new MaskPrescriptionData { PatientID = patientID };
        }
    }
}
