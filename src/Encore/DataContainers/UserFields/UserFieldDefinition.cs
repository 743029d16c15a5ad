using System;

namespace Encore.DataContainers.UserFields
{
    /// <summary>
    /// A field a company defines for its records; values are kept per person under its key guid.
    /// </summary>
    public class UserFieldDefinition
    {
        public Guid KeyGuid { get; set; }
        public int CompanyId { get; set; }
        public UserFieldDefinitionEntity Entity { get; set; }
        public string Name { get; set; }
        public string DefaultValue { get; set; }
    }
}
