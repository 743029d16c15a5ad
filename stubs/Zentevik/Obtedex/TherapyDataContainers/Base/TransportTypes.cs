// Stand-in for the transport types of the maker's therapy-data containers (Zentevik.Obtedex), which no
// package registry serves: the ways therapy data reaches Encore, written from Encore's callers.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// How therapy data or a prescription travels between a device and Encore.
    /// </summary>
    public enum TransportTypes
    {
        Unknown = 0,
        SmartCard = 1,
        Modem = 2,
        USB = 3,
        Internet = 4,
        PhoneIn = 5
    }
}
