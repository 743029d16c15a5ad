using Encore.BL.Interface.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers.Prescription;
using Encore.DI;

namespace Encore.BL.TherapyData
{
    /// <summary>
    /// The business object of a patient's device prescription.
    /// </summary>
    public class DeviceRxBO : IDeviceRxBO
    {
        private readonly IPrescriptionDataAccess _prescriptionDataAccess = (IPrescriptionDataAccess)DIContext.GetObject("PrescriptionDataAccess");
        private bool _corrupted;

        public DeviceRxData Data { get; private set; } = new DeviceRxData();

        public void LoadByPatientID(int patientID)
        {
            Data = _prescriptionDataAccess.GetDevicePrescription(patientID, null, out _corrupted) ?? new DeviceRxData { PatientID = patientID };
        }

        public void LoadByInteractionID(int interactionID)
        {
            Data = _prescriptionDataAccess.GetDevicePrescription(null, interactionID, out _corrupted) ?? new DeviceRxData { InteractionID = interactionID };
        }

        /// <summary>True when a prescription is loaded whose settings no longer match the checksum stored with them.</summary>
        public bool CheckIfCorrupted()
        {
            return _corrupted;
        }
    }
}
