namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A contact with a patient with its notes and the user who recorded it.
    /// </summary>
    public class SRPatientOutreachWithDetails : SRPatientOutreach
    {
        public string Notes { get; set; }
        public string UpdatedBy { get; set; }
    }
}
