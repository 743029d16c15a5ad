using System;
using System.Collections.Generic;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Interface.Prescription
{
    /// <summary>
    /// A patient's device prescription: loaded, checked against its device definition, stored with
    /// history, then delivered on a medium or outside Encore.
    /// </summary>
    public interface IDeviceRxBO
    {
        /// <summary>
        /// The prescription loaded or given; an empty one (ID 0) when there is none. Setting it marks whether
        /// it keeps the rules (IsValid) and whether its settings still match those stored under its id.
        /// </summary>
        DeviceRxData Data { get; set; }

        /// <summary>The broken rules of the prescription: settings out of the device definition's ranges, a bad serial number.</summary>
        ValidationResults ValidationResults { get; }

        /// <summary>Loads the patient's current device prescription.</summary>
        void LoadByPatientID(int patientID);

        /// <summary>
        /// Loads the device prescription of the interaction with this id; Data is an empty one (ID
        /// 0) when there is none.
        /// </summary>
        void LoadByInteractionID(int interactionID);

        /// <summary>
        /// As LoadByInteractionID, found by the interaction's guid.
        /// </summary>
        void LoadByInteractionGuid(Guid interactionGuid);

        /// <summary>True when the prescription's stored settings no longer match their checksum.</summary>
        bool CheckIfCorrupted();

        /// <summary>
        /// Stores the prescription as the patient's current one when it keeps the rules, the earlier ones staying as history;
        /// says whether the modem must be reset (another device) and whether to warn that therapy data is cleared (another model).
        /// </summary>
        ValidationResults Save(out bool resetModem, out bool clearTherapyDataWarning);

        /// <summary>Stores the loaded prescription as changed (e.g. its type) beside the earlier state, which stays as history.</summary>
        void InsertPrescriptionHistory();

        /// <summary>The transport media the device takes prescriptions on.</summary>
        IList<MCTransportTypes> GetValidTransportMedia(string device);

        /// <summary>The prescription's settings and the calculated ones (device, serial number, transport, keep on media), encoded for the device.</summary>
        List<Setting> GetEncodedSettings(bool keepPrescriptionOnMediaAfterDelivery, MCTransportTypes transportMedia);

        /// <summary>Writes the encoded prescription to the medium and records it as sent; refuses a corrupted or invalid prescription.</summary>
        MediaControllerStatus SendToMedia(MediaDescriptor mediaDescriptor, bool keepPrescriptionOnMediaAfterDelivery);

        /// <summary>Records the loaded prescription as sent to the device outside Encore.</summary>
        void SendRxOutsideEncore();
    }
}
