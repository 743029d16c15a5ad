namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// An accessory prescription: a number of an accessory of the company's accessory list.
    /// </summary>
    public class AccessoryPrescriptionData
    {
        /// <summary>The prescription's id; 0 when none is stored.</summary>
        public int ID { get; set; }

        public int PatientID { get; set; }

        /// <summary>The accessory: an item of the company's accessory list.</summary>
        public int AccessoryId { get; set; }

        public string AccessoryName { get; set; }
        public int Quantity { get; set; } = 1;
    }
}
