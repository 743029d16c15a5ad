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
        public EquipmentData Equipment { get; set; } = new EquipmentData();

        public int MaskId { get { return Equipment.ID; } set { Equipment.ID = value; } }
        public string MaskName { get { return Equipment.Description; } set { Equipment.Description = value; } }
        public string MaskSize { get; set; }

        /// <summary>When the mask was prescribed (UTC), recorded as the save's interaction; now when not set.</summary>
        public DateTime InteractionTime { get; set; }

        public int CreatedByPersonID { get; set; }
        public int PrescribedByPersonID { get; set; }
    }
}
