using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Facades
{
    /// <summary>
    /// The installation's configuration as the business layer reads it.
    /// </summary>
    public class AppConfigFacade
    {
        private readonly IAppConfigDataAccess _appConfigDataAccess = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");

        /// <summary>
        /// Creates an AppConfigFacade.
        /// </summary>
        public static AppConfigFacade Factory()
        {
            return new AppConfigFacade();
        }

        /// <summary>
        /// The schema version the database records.
        /// </summary>
        public string GetCurrentDatabaseVersion()
        {
            return _appConfigDataAccess.GetCurrentDatabaseVersion();
        }

        #region Entity settings

        /// <summary>
        /// The settings in effect for an entity: each at the entity's own level, else the nearest level above it,
        /// else the application default; with getAntecedentValues the values of the levels above come too.
        /// </summary>
        public EntitySettings GetEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level,
            int entityId, bool getAntecedentValues = false)
        {
            return _appConfigDataAccess.GetEntitySettings(settingDefinitions, level, entityId, getAntecedentValues);
        }

        /// <summary>
        /// The settings in effect for a company.
        /// </summary>
        public EntitySettings GetEntitySettingsInEffectForCompany(IEnumerable<SettingDefinition> settingDefinitions, int companyId)
        {
            return GetEntitySettings(settingDefinitions, EntityHierarchyLevel.Company, companyId);
        }

        /// <summary>
        /// Checks that each new or changed value is of its definition's type; null settings are valid.
        /// </summary>
        public ValidationResults ValidateEntitySettings(EntitySettings entitySettings)
        {
            ValidationResults results = new ValidationResults();
            foreach (EntitySetting setting in (entitySettings ?? new EntitySettings()).Where(s => s.IsNew || s.WasModified))
            {
                try
                {
                    Convert.ChangeType(setting.Value, setting.Definition.ValueType, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    results.AddResult(new ValidationResult("errInvalidSettingValue", setting.Value, setting.Definition.Name, null, null));
                }
            }
            return results;
        }

        /// <summary>
        /// Stores the new and changed settings when each value is of its definition's type.
        /// </summary>
        public ValidationResults SaveEntitySettings(EntitySettings entitySettings)
        {
            ValidationResults results = ValidateEntitySettings(entitySettings);
            if (results.IsValid)
            {
                _appConfigDataAccess.SaveEntitySettings(entitySettings);
            }
            return results;
        }

        #endregion
    }
}
