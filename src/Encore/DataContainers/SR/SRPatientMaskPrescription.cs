using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A mask prescription resupply hands on (or queues with an order): the patient by guid or by UUID
    /// (facility patient ID) and the mask of the company's mask list.
    /// </summary>
    public class SRPatientMaskPrescription
    {
        /// <summary>The queue item's id; 0 for one not queued.</summary>
        public int QueueID { get; set; }

        /// <summary>The patient's guid; empty when the UUID names the patient.</summary>
        public Guid PatientID { get; set; }

        public string PatientUUID { get; set; }
        public int EquipmentID { get; set; }
        public Guid EquipmentGUID { get; set; }
        public string EquipmentDesc { get; set; }

        /// <summary>When the mask was prescribed, in the patient's time; null when not known.</summary>
        public DateTime? PrescriptionDate { get; set; }
    }
}
