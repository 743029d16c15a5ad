namespace Encore.DataContainers
{
    /// <summary>
    /// A patient as lists show it.
    /// </summary>
    public class PatientBrief
    {
        public int PatientID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int OfficeId { get; set; }
        public int ClinicianId { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>Which patients a patient list holds, by their state.</summary>
    public enum PatientBriefFilterType
    {
        All = 0,
        Active = 1,
        Inactive = 2
    }

    /// <summary>Which patients a user's lists cover: the company's, the user's own, or those of the user's patient groups.</summary>
    public enum PatientSearchType
    {
        AllPatients = 0,
        MyPatients = 1,
        PatientGroupPatients = 2
    }
}
