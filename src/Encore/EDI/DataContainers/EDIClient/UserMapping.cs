namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient and a user who sees it through its patient group.</summary>
    public class UserMapping
    {
        public int PatientId { get; set; }
        public int UserId { get; set; }
    }
}
