namespace Encore.BL.DeviceDefinition.Parser
{
    /// <summary>
    /// Imports device definitions into a company's lists on behalf of a signed-in user.
    /// </summary>
    public class DeviceDefinitionImporter
    {
        /// <summary>
        /// Creates the importer of a user and company.
        /// </summary>
        public DeviceDefinitionImporter(string userName, int companyId)
        {
            UserName = userName;
            CompanyId = companyId;
        }

        /// <summary>The user the importer works for.</summary>
        public string UserName { get; private set; }

        /// <summary>The company whose lists the importer fills.</summary>
        public int CompanyId { get; private set; }
    }
}
