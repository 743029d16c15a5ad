using System;
using System.Collections.Generic;
using Encore.DataContainers;

namespace Encore.EDI.DataContainers.Types.Interaction
{
    /// <summary>The therapy data downloads (interactions of type TherapyData) of a patient, newest first.</summary>
    public class TherapyDownloadsDT
    {
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public List<InteractionData> Downloads { get; set; }
    }
}
