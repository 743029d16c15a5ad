using System;
using Encore.DataContainers.Prescription;

namespace Encore.DAL.Interface.Prescription
{
    /// <summary>
    /// Data access of device, mask and humidifier prescriptions. A device prescription's settings
    /// are stored with a checksum, so that a later change to them can be detected.
    /// </summary>
    public interface IPrescriptionDataAccess
    {
        /// <summary>
        /// The patient's current device prescription (patient id) or that of an interaction (interaction id),
        /// and whether its settings no longer match the checksum stored with them; null when there is none.
        /// </summary>
        DeviceRxData GetDevicePrescription(int? patientId, int? interactionId, out bool corrupted);

        /// <summary>The interaction of the guid; 0 when there is none.</summary>
        int GetInteractionId(Guid interactionGuid);

        /// <summary>True when the prescription's settings differ from those stored under its id or fail the stored checksum.</summary>
        bool IsCorrupted(DeviceRxData prescription);

        /// <summary>
        /// Stores a device prescription (settings and their checksum) as a new row and sets its id. The row becomes the
        /// patient's current prescription (asCurrent) or takes the place of the row of the prescription's former id.
        /// </summary>
        void InsertDevicePrescription(DeviceRxData prescription, bool asCurrent);

        /// <summary>Records a new interaction of the type (e.g. a prescription sent) and ties the prescription to it.</summary>
        void RecordPrescriptionSent(DeviceRxData prescription, string interactionType);

        /// <summary>The patient's current mask prescription; null when there is none.</summary>
        MaskPrescriptionData GetCurrentMaskPrescription(int patientId);

        /// <summary>
        /// Stores the mask prescription as the patient's current one and sets its id; records an interaction
        /// (MaskPrescription) of its time, the user and the person who created it.
        /// </summary>
        void SaveMaskPrescription(MaskPrescriptionData prescription, string userName);

        /// <summary>The patient's current humidifier prescription; null when there is none.</summary>
        HumidifierPrescriptionData GetCurrentHumidifierPrescription(int patientId);

        /// <summary>Stores the humidifier prescription as the patient's current one and sets its id.</summary>
        void SaveHumidifierPrescription(HumidifierPrescriptionData prescription);
    }
}
