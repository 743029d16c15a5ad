using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A patient whose eligibility information is to be entered: none yet (new) or due for renewal.
    /// </summary>
    public class SRPatientNeedInfo : SRPatient
    {
        /// <summary>The end of the patient's eligibility; null when none is entered.</summary>
        public DateTime? EligibleUntil { get; set; }
    }
}
