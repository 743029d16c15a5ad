using System.Collections.Generic;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Its GetSupportedDevice has the same signature and summary as
    /// IDeviceSupportDataAccess.GetSupportedDevice.
    /// </summary>
    public interface IDeviceDataAccess
    {
        /// <summary>
        /// The models of the signed-in user's company's active device list that run the mode, of the device category
        /// and, when asked, dual mode; in the list's own order (the order the company entered them) or by device name.
        /// </summary>
        IList<string> GetSupportedDevice(string modeID, string deviceCategory, bool deviceSupportsDualMode, bool sortByUserDefinedOrder);

        /// <summary>The name of the device whose model or model number it is; null when there is none.</summary>
        string GetDeviceDescriptionByUnitModel(string unitModel);
    }
}
