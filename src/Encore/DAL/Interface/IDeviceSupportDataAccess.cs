using System.Collections.Generic;
using Encore.MediaController.Common;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the devices Encore supports: the companies' device lists, the device definitions and the stored prescription settings.
    /// </summary>
    public interface IDeviceSupportDataAccess
    {
        /// <summary>True when the device definitions name the company's country for the model.</summary>
        bool GetDeviceSupportedInCompanyCountry(string deviceCode, int companyId);

        /// <summary>The mode and mode attribute of the stored prescription settings of the id; null when there are none.</summary>
        void GetModeAndModeAttributeFromDBID(int DBID, out string mode, out string modeAttribute);

        /// <summary>The device model of the stored prescription settings of the id; null when there are none.</summary>
        string GetDeviceFromDBID(int DBID);

        /// <summary>The id of the model in the signed-in user's company's device list; 0 when it is not there.</summary>
        int GetDeviceDBIDFromDeviceCode(string device);

        /// <summary>The id and state of the model in the signed-in user's company's device list; 0 when it is not there.</summary>
        void GetDeviceEnabledInformation(string deviceCode, out int deviceID, out bool deleted, out bool enabled);

        /// <summary>The modes of the device category's models, each once.</summary>
        IList<string> GetTherapyModes(string deviceCategory);

        /// <summary>
        /// The models of the signed-in user's company's active device list that run the mode, of the device category
        /// and, when asked, dual mode; in the list's own order (the order the company entered them) or by device name.
        /// </summary>
        IList<string> GetSupportedDevice(string modeID, string deviceCategory, bool deviceSupportsDualMode, bool sortByUserDefinedOrder);

        /// <summary>The transport media the model takes prescriptions and data on.</summary>
        IList<MCTransportTypes> GetValidMediaForDevice(string deviceID);

        /// <summary>The card the device of the company's device list takes.</summary>
        DeviceMediaClass GetDeviceMediaClassByDeviceID(int deviceID);
    }
}
