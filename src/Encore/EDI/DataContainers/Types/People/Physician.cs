namespace Encore.EDI.DataContainers.Types.People
{
    /// <summary>A physician of the company's list exchanged by EDI.</summary>
    public class Physician : EDIEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string GroupPractice { get; set; }
    }
}
