using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A resupply order of a patient, as it is recorded; OrderID 0 records a new one.
    /// </summary>
    public class SROrderInfo
    {
        public int OrderID { get; set; }
        public Guid PatientGUID { get; set; }
        public SROrderStatus Status { get; set; }
        public DateTime OrderDate { get; set; }

        /// <summary>What is ordered, e.g. "Nasal mask, 2 filters".</summary>
        public string Items { get; set; }
    }
}
