namespace Encore.DataContainers.People
{
    /// <summary>
    /// A physician of a company's list: a sleep doctor or a patient's primary care physician.
    /// </summary>
    public class Physician
    {
        public Person AssociatedPerson { get; set; } = new Person();
        public string Title { get; set; }
        public string GroupPractice { get; set; }
        public string ExternalId { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
