namespace Encore.DataContainers.BusinessUnits
{
    /// <summary>
    /// Countries a company is shipped to; each value is the numeric ISO 3166 code.
    /// </summary>
    public enum Country
    {
        Canada = 124,
        USA = 840
    }
}
