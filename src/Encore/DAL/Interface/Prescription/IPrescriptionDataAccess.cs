using Encore.DataContainers.Prescription;

namespace Encore.DAL.Interface.Prescription
{
    /// <summary>
    /// Data access of prescriptions.
    /// </summary>
    public interface IPrescriptionDataAccess
    {
        /// <summary>
        /// The patient's current device prescription (patient id) or that of an interaction (interaction id),
        /// and whether its settings no longer match the checksum stored with them; null when there is none.
        /// </summary>
        DeviceRxData GetDevicePrescription(int? patientId, int? interactionId, out bool corrupted);

        /// <summary>The patient's current mask prescription; null when there is none.</summary>
        MaskPrescriptionData GetCurrentMaskPrescription(int patientId);
    }
}
