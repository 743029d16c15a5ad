using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A resupply order of a patient, as lists show it.
    /// </summary>
    public class SROrder : SRPatient
    {
        public int OrderID { get; set; }
        public SROrderStatus Status { get; set; }
        public DateTime OrderDate { get; set; }
        public string Items { get; set; }
    }
}
