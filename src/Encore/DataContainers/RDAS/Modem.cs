namespace Encore.DataContainers.RDAS
{
    /// <summary>
    /// A modem shipped to a company.
    /// </summary>
    public class Modem
    {
        public string SerialNumber { get; set; }
        public int CompanyId { get; set; }
    }
}
