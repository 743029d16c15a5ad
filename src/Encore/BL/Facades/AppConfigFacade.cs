using System.Collections.Generic;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.Settings;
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

        /// <summary>
        /// Stores a company's backup settings when they keep the rules: an enabled backup has a folder,
        /// runs every 1 to 365 days at an hour of the day, and keeps 1 to 99 copies.
        /// </summary>
        public ValidationResults SetCompanyBackupSettings(BackupSettingsData backupSettings)
        {
            ValidationResults results = new ValidationResults();
            if (backupSettings.BackupEnabled && string.IsNullOrWhiteSpace(backupSettings.BackupPath))
            {
                results.AddResult(new ValidationResult("errBackupPathRequired", backupSettings, "errBackupPathRequired", null, null));
            }
            if (backupSettings.IntervalDays < 1 || backupSettings.IntervalDays > 365)
            {
                results.AddResult(new ValidationResult("errBackupIntervalInvalid", backupSettings.IntervalDays, "errBackupIntervalInvalid", null, null));
            }
            if (backupSettings.BackupHour < 0 || backupSettings.BackupHour > 23)
            {
                results.AddResult(new ValidationResult("errBackupHourInvalid", backupSettings.BackupHour, "errBackupHourInvalid", null, null));
            }
            if (backupSettings.CopiesToKeep < 1 || backupSettings.CopiesToKeep > 99)
            {
                results.AddResult(new ValidationResult("errBackupCopiesInvalid", backupSettings.CopiesToKeep, "errBackupCopiesInvalid", null, null));
            }
            if (results.IsValid)
            {
                _appConfigDataAccess.SetCompanyBackupSettings(backupSettings);
            }
            return results;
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
        /// Stores the new and changed settings when each value is of its definition's type.
        /// </summary>
        public ValidationResults SaveEntitySettings(EntitySettings entitySettings)
        {
            ValidationResults results = ((IEntitySettingsValidator)DIContext.GetObject("EntitySettingsValidator")).Validate(entitySettings);
            if (results.IsValid)
            {
                _appConfigDataAccess.SaveEntitySettings(entitySettings);
            }
            return results;
        }

        #endregion
    }
}
