using Encore.DataContainers.Prescription;

namespace Encore.BL.Interface.Prescription
{
    /// <summary>
    /// The business object of a patient's device prescription.
    /// </summary>
    public interface IDeviceRxBO
    {
        /// <summary>The prescription loaded; an empty one (ID 0) when there is none.</summary>
        DeviceRxData Data { get; }

        /// <summary>Loads the patient's current device prescription.</summary>
        void LoadByPatientID(int patientID);

        /// <summary>Loads the device prescription of an interaction.</summary>
        void LoadByInteractionID(int interactionID);

        /// <summary>True when the loaded prescription's stored settings no longer match their checksum.</summary>
        bool CheckIfCorrupted();
    }
}
