namespace Obtedex.HL7.HL7Encore.DataContainers
{
    /// <summary>
    /// A company's HL7 interface settings.
    /// </summary>
    public class HL7Settings
    {

        /// <summary>True when the company exchanges patient records over HL7.</summary>
        public bool HL7Enabled { get; set; }
    }
}
