/*
 * A user as a user search lists it, with its office by name rather than id.
 */
namespace Encore.DataContainers.People
{
    public class UserSearchResult
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OfficeName { get; set; }
        public bool IsActive { get; set; }
    }
}
