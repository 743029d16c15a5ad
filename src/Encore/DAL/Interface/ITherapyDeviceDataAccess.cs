using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the therapy devices seen in therapy-data downloads.
    /// </summary>
    public interface ITherapyDeviceDataAccess
    {
        /// <summary>The device of the serial number; null when none has been seen.</summary>
        DeviceStatusDataContainer GetDeviceStatusBySerialNumber(string serialNumber);

        /// <summary>The features the patient's last downloaded device of the model is capable of.</summary>
        IDictionary<string, bool> GetDeviceCapableFlagsForPatient(string deviceCode, int patientID);

        /// <summary>The firmware of the patient's last downloaded device of the model; empty when there is none.</summary>
        string GetPatientDeviceFirmware(string deviceCode, int patientID);

        /// <summary>The device of an interaction; an empty one when it names none.</summary>
        DeviceData GetDeviceModel(int interactionID);

        /// <summary>The device of the patient's last download with sessions between the times (UTC); an empty one when there is none.</summary>
        DeviceData GetLastDeviceModel(int patientID, DateTime startTime, DateTime endTime);
    }
}
