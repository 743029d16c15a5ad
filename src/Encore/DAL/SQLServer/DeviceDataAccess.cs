using Encore.DAL.Interface;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of therapy devices.
    /// </summary>
    public class DeviceDataAccess : IDeviceDataAccess
    {
    }
}
