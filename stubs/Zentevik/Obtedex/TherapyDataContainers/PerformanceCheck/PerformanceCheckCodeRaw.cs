// Stand-in for the raw performance-check code container of the maker's therapy-data library (Zentevik.Obtedex),
// which no package registry serves: a code as the device shows it, written from Encore's callers.
namespace Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck
{
    /// <summary>
    /// A performance-check code as the device shows it, with the check and value it carries.
    /// </summary>
    public class PerformanceCheckCodeRaw : PerformanceCheckBase
    {
        public string RawCode { get; set; }
    }

    /// <summary>The code formats of the device generations.</summary>
    public enum PerformanceCheckVersion
    {
        Version1 = 0,
        Version2 = 1
    }
}
