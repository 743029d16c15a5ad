namespace Encore.DataContainers.People
{
    /// <summary>
    /// A named group of a company's patients; users may be limited to the patients of their groups.
    /// </summary>
    public class PatientGroup
    {
        public int PatientGroupId { get; set; }
        public string Name { get; set; }
    }
}
