namespace Encore.DataContainers.RDAS
{
    /// <summary>
    /// What a modem search compares its text with.
    /// </summary>
    public enum ModemSearchFilterType
    {
        SerialNumber = 0,
        CompanyName = 1
    }
}
