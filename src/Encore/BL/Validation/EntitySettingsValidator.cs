/*
 * Validates settings by converting each new or modified setting's value to its definition's value
 * type with the invariant culture. Each value that fails to convert adds one error result.
 */
using System;
using System.Globalization;
using System.Linq;
using Encore.BL.Validation.Interface;
using Encore.DataContainers.Entity;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation
{
    /// <summary>
    /// Checks that each new or changed setting's value is of its definition's type.
    /// </summary>
    public class EntitySettingsValidator : IEntitySettingsValidator
    {
        public ValidationResults Validate(EntitySettings entitySettings)
        {
            ValidationResults results = new ValidationResults();
            // A null collection is treated as empty, so the result is valid. Unchanged settings
            // are never checked.
            foreach (EntitySetting setting in (entitySettings ?? new EntitySettings()).Where(s => s.IsNew || s.WasModified))
            {
                try
                {
                    Convert.ChangeType(setting.Value, setting.Definition.ValueType, CultureInfo.InvariantCulture);
                }
                catch (SystemException e) when (e is FormatException or OverflowException or InvalidCastException)
                {
                    // Only format, overflow and cast failures become results: "abc" to Int32 or
                    // "300" to Byte. Any other exception from the conversion reaches the caller.
                    results.AddResult(new ValidationResult("errInvalidSettingValue", setting.Value, setting.Definition.Name, null, null));
                }
            }
            return results;
        }
    }
}
