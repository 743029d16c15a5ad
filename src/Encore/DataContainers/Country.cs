namespace Encore.DataContainers
{
    /// <summary>Countries by their ISO 3166 numeric code (a company's Country); NA when none is known.</summary>
    public enum Country
    {
        NA = 0,
        US = 840
    }
}
