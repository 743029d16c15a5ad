namespace Encore.DataContainers
{
    /// <summary>
    /// Countries by their ISO 3166 numeric code (a company's Country, the country it is shipped to); NA when none is
    /// known. US and USA are the same country.
    /// </summary>
    public enum Country
    {
        NA = 0,
        Canada = 124,
        US = 840,
        USA = 840
    }
}
