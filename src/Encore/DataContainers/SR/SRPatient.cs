using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A patient as resupply lists show it.
    /// </summary>
    public class SRPatient
    {
        public int PatientID { get; set; }
        public Guid PatientGUID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
