// Stand-in for the download-source types of the maker's therapy-data library (Zentevik.Obtedex), which no
// package registry serves: where stored data came from, written from Encore's callers.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// Where a stored download came from.
    /// </summary>
    public enum DalTransportTypes
    {
        Unknown = 0,
        SmartCard = 1,
        Modem = 2,
        Manual = 3
    }
}
