namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A humidifier prescription: a humidifier of the company's humidifier list.
    /// </summary>
    public class HumidifierPrescriptionData
    {
        /// <summary>The prescription's id; 0 when none is stored.</summary>
        public int ID { get; set; }

        public int PatientID { get; set; }

        /// <summary>The humidifier: an item of the company's humidifier list.</summary>
        public int HumidifierId { get; set; }

        public string HumidifierName { get; set; }
    }
}
