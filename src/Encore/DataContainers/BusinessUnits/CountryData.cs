namespace Encore.DataContainers.BusinessUnits
{
    /// <summary>
    /// A country the installation serves: its numeric ISO 3166 code and name.
    /// </summary>
    public class CountryData
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
