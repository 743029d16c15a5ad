// Stand-in for the raw download container of the maker's therapy-data library (Zentevik.Obtedex), which no
// package registry serves: the bytes of a download as the device gave them, written from Encore's callers.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// The bytes of a download and the kind of download they are (SmartCard, UDF, XML ...).
    /// </summary>
    public class PatientTherapyDeviceDataRaw
    {
        public int InteractionId { get; set; }
        public string DataType { get; set; }
        public byte[] Data { get; set; }
    }
}
