namespace Encore.BL.DeviceDefinition.Parser
{
    /// <summary>
    /// Imports device definitions into a company's lists on behalf of a signed-in user.
    /// </summary>
    public class DeviceDefinitionImporter
    {
        /// <summary>
        /// Both values are kept as given; the private setters keep them fixed after construction.
        /// </summary>
        public DeviceDefinitionImporter(string userName, int companyId)
        {
            UserName = userName;
            CompanyId = companyId;
        }

        public string UserName { get; private set; }

        /// <summary>The company whose lists the importer fills.</summary>
        public int CompanyId { get; private set; }
    }
}
