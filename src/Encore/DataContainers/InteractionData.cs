using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// An interaction of a patient's device with Encore: therapy data read or a prescription sent.
    /// </summary>
    public class InteractionData
    {
        public int InteractionId { get; set; }
        public Guid InteractionGuid { get; set; }
        public int PatientId { get; set; }
        public string InteractionType { get; set; }
        public DateTime InteractionTime { get; set; }
        public string UserName { get; set; }
    }
}
