using System;

namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient's Encore id and GUID against the client's id of it (the facility patient ID).</summary>
    public class PatientMapping
    {
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public string ExternalId { get; set; }
    }
}
