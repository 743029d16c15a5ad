namespace Encore.DataContainers.People
{
    /// <summary>
    /// A person's stored record.
    /// </summary>
    public class PersonData
    {
        public int PersonId { get; set; }
        public int CompanyId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
