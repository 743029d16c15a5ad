namespace Encore.DataContainers
{
    /// <summary>
    /// A time zone as Encore keeps it: hours from UTC.
    /// </summary>
    public class EncoreTimeZone
    {
        public double TimeZoneOffset { get; set; }
    }
}
