namespace Encore.DataContainers.People
{
    /// <summary>
    /// A user as lists show it.
    /// </summary>
    public class UserBrief
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int OfficeId { get; set; }
        public bool IsActive { get; set; }
    }
}
