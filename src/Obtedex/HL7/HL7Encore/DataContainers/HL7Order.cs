using System;

namespace Obtedex.HL7.HL7Encore.DataContainers
{
    /// <summary>
    /// An order for a patient received over HL7.
    /// </summary>
    public class HL7Order
    {
        public int OrderId { get; set; }
        public int PatientId { get; set; }

        /// <summary>
        /// In HL7 the placer order number is the order's number in the system that placed it.
        /// </summary>
        public string PlacerOrderNumber { get; set; }

        public string OrderText { get; set; }

        public DateTime OrderDate { get; set; }

        /// <summary>False once the order has been filled or cancelled.</summary>
        public bool IsActive { get; set; }
    }
}
