using System;

namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient chosen for a bulk export, with when it last changed.</summary>
    public class PatientSelection
    {
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public string ExternalId { get; set; }

        /// <summary>When the patient last changed (UTC); its creation when it never did.</summary>
        public DateTime ModificationDate { get; set; }
    }
}
