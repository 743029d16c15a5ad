// Stand-in for the performance-check containers of the maker's therapy-data library (Zentevik.Obtedex), which
// no package registry serves: one result a device reports of its self test, written from Encore's callers.
namespace Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck
{
    /// <summary>
    /// One performance-check result: which check (its code number) and the value the device measured.
    /// </summary>
    public class PerformanceCheckBase
    {
        public int CodeNumber { get; set; }
        public int Value { get; set; }

        /// <summary>True when the value lies in the range the check allows.</summary>
        public bool Passed { get; set; }
    }
}
