namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of therapy devices.
    /// </summary>
    public interface IDeviceDataAccess
    {
    }
}
