using System;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A mask prescription: a mask of the company's mask list and its size.
    /// </summary>
    public class MaskPrescriptionData
    {
        /// <summary>The prescription's id; 0 when none is stored.</summary>
        public int ID { get; set; }

        public int PatientID { get; set; }

        /// <summary>The mask: an item of the company's mask list.</summary>
        public int MaskId { get; set; }

        public string MaskName { get; set; }
        public string MaskSize { get; set; }
        public DateTime Created { get; set; }
    }
}
