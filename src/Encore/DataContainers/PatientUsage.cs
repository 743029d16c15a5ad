using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// A patient found by a patient search.
    /// </summary>
    public class PatientUsage
    {
        public int PatientID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime BirthDate { get; set; }
        public string FacilityPatientID { get; set; }
        public string OfficeName { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>What a patient search compares its value with.</summary>
    public enum FilterType
    {
        LastName = 0,
        FirstName = 1,
        Birthday = 2,
        IssueDate = 3,
        FacilityPatientID = 4
    }
}
