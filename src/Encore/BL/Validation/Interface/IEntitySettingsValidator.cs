using Encore.DataContainers.Entity;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation.Interface
{
    /// <summary>
    /// Resolved from DIContext by the name "EntitySettingsValidator".
    /// </summary>
    public interface IEntitySettingsValidator
    {
        /// <summary>The broken rules of the new and changed settings; null settings are valid.</summary>
        ValidationResults Validate(EntitySettings entitySettings);
    }
}
