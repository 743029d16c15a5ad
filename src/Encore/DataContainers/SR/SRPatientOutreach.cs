using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A contact with a patient about resupply, as lists show it.
    /// </summary>
    public class SRPatientOutreach : SRPatient
    {
        public Guid PatientOutreachGUID { get; set; }
        public SROutreachStatus Status { get; set; }
        public DateTime OutreachDate { get; set; }
    }
}
