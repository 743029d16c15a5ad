namespace Encore.DataContainers.BusinessUnits
{
    /// <summary>
    /// An office as lists show it.
    /// </summary>
    public class OfficeBrief
    {
        public int OfficeId { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public OfficeTypes OfficeType { get; set; }
        public bool IsActive { get; set; }
    }
}
