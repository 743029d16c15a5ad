using System.Collections.Generic;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.Insurance;
using Encore.DataContainers.People;
using Encore.DataContainers.Settings;
using Encore.DI;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Facades
{
    /// <summary>
    /// The installation's configuration as the business layer reads it.
    /// </summary>
    public class AppConfigFacade
    {
        /// <summary>
        /// The data access is resolved once for each facade instance.
        /// </summary>
        private readonly IAppConfigDataAccess _appConfigDataAccess = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");

        /// <summary>
        /// Each call returns a new instance with its own data access.
        /// </summary>
        public static AppConfigFacade Factory()
        {
            return new AppConfigFacade();
        }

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
            // Every rule is checked and all broken ones are reported together; nothing is stored
            // unless all of them pass.
            ValidationResults results = new ValidationResults();
            // The folder is required only when backup is enabled. The interval, hour and copy
            // count are checked either way.
            if (backupSettings.BackupEnabled && string.IsNullOrWhiteSpace(backupSettings.BackupPath))
            {
                results.AddResult(new ValidationResult("errBackupPathRequired", backupSettings, "errBackupPathRequired", null, null));
            }
            // The bounds are inclusive: 1 and 365 pass, 0 and 366 fail.
            if (backupSettings.IntervalDays < 1 || backupSettings.IntervalDays > 365)
            {
                results.AddResult(new ValidationResult("errBackupIntervalInvalid", backupSettings.IntervalDays, "errBackupIntervalInvalid", null, null));
            }
            // The hour runs from 0 to 23 inclusive, so 24 is refused.
            if (backupSettings.BackupHour < 0 || backupSettings.BackupHour > 23)
            {
                results.AddResult(new ValidationResult("errBackupHourInvalid", backupSettings.BackupHour, "errBackupHourInvalid", null, null));
            }
            // The bounds are inclusive: 1 and 99 pass, 0 and 100 fail.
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

        #region Lists

        /// <summary>Adds a contact reason to the company's list and returns its id.</summary>
        public int AddContactReason(EncoreListItem item)
        {
            // The item is stored as given, with no rule checks; the list access is resolved on
            // each call.
            return ((IListDataAccess)DIContext.GetObject("ListDataAccess")).AddListItem(item, ListTypes.ContactReasonList);
        }

        /// <summary>Adds a contact type to the company's list and returns its id.</summary>
        public int AddContactType(EncoreListItem item)
        {
            return ((IListDataAccess)DIContext.GetObject("ListDataAccess")).AddListItem(item, ListTypes.ContactTypeList);
        }

        /// <summary>Adds an insurance provider to the company's list when it keeps the rules; sets its id.</summary>
        public ValidationResults ValidateAndAddInsuranceProvider(InsurancePlan insuranceProvider)
        {
            // Adding and changing a provider use the same rules, so a provider that could not be
            // added cannot be changed into that state either.
            ValidationResults results = ValidateInsuranceProvider(insuranceProvider);
            if (results.IsValid)
            {
                _appConfigDataAccess.AddInsuranceProvider(insuranceProvider);
            }
            return results;
        }

        /// <summary>Stores the changes of an insurance provider when they keep the rules.</summary>
        public ValidationResults ValidateAndSetInsuranceProvider(InsurancePlan insuranceProvider)
        {
            ValidationResults results = ValidateInsuranceProvider(insuranceProvider);
            if (results.IsValid)
            {
                _appConfigDataAccess.SetInsuranceProvider(insuranceProvider);
            }
            return results;
        }

        /// <summary>Adds a physician to the company's list when it keeps the rules; sets the id of its person.</summary>
        public ValidationResults ValidateAndAddPhysician(Physician physician)
        {
            ValidationResults results = ValidatePhysician(physician);
            if (results.IsValid)
            {
                _appConfigDataAccess.AddPhysician(physician);
            }
            return results;
        }

        /// <summary>Stores the changes of a physician when they keep the rules.</summary>
        public ValidationResults ValidateAndUpdatePhysician(Physician physician)
        {
            ValidationResults results = ValidatePhysician(physician);
            if (results.IsValid)
            {
                _appConfigDataAccess.UpdatePhysician(physician);
            }
            return results;
        }

        /// <summary>
        /// Adds a sleep lab to the company's list when it has a name and an external ID no other sleep lab of the
        /// company has; sets its id.
        /// </summary>
        public ValidationResults ValidateAndAddSleepLab(Office sleepLab, string externalId)
        {
            ValidationResults results = new ValidationResults();
            // Both checks run before anything is stored, so a nameless lab with a taken external
            // ID reports both keys.
            if (string.IsNullOrWhiteSpace(sleepLab.FacilityName))
            {
                results.AddResult(new ValidationResult("errSleepLabNameRequired", sleepLab, "errSleepLabNameRequired", null, null));
            }
            // Record id 0 treats the lab as new, so any existing use of the external ID is a
            // clash.
            AddExternalIdResult(results, ListTypes.SleepLabList, 0, externalId);
            if (results.IsValid)
            {
                // AddSleepLab must run first, because the list entry below is keyed by the
                // sleepLab.Id it sets.
                _appConfigDataAccess.AddSleepLab(sleepLab);
                ((IListDataAccess)DIContext.GetObject("ListDataAccess")).SetListItem(
                    new EncoreListItem { DataID = sleepLab.Id, ExternalID = externalId, IsActive = true }, ListTypes.SleepLabList);
            }
            return results;
        }

        /// <summary>A provider has a name, and an external ID no other provider of the company has.</summary>
        private ValidationResults ValidateInsuranceProvider(InsurancePlan insuranceProvider)
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(insuranceProvider.Name))
            {
                results.AddResult(new ValidationResult("errInsuranceProviderNameRequired", insuranceProvider, "errInsuranceProviderNameRequired", null, null));
            }
            // The provider's own id keeps an update that leaves its external ID unchanged from
            // counting as a clash with itself; a new provider has id 0.
            AddExternalIdResult(results, ListTypes.InsuranceProviderList, insuranceProvider.ProviderId, insuranceProvider.ExternalId);
            return results;
        }

        /// <summary>A physician has a first and a last name, and an external ID no other physician of the company has.</summary>
        private ValidationResults ValidatePhysician(Physician physician)
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(physician.AssociatedPerson.FirstName))
            {
                results.AddResult(new ValidationResult("errPhysicianFirstNameRequired", physician, "errPhysicianFirstNameRequired", null, null));
            }
            if (string.IsNullOrWhiteSpace(physician.AssociatedPerson.LastName))
            {
                results.AddResult(new ValidationResult("errPhysicianLastNameRequired", physician, "errPhysicianLastNameRequired", null, null));
            }
            // The person's id keeps a physician from clashing with its own external ID when saved
            // again.
            AddExternalIdResult(results, ListTypes.PhysicianList, physician.AssociatedPerson.Id, physician.ExternalId);
            return results;
        }

        /// <summary>Adds errExternalIDExists when another record of the list has the record's new external ID.</summary>
        internal void AddExternalIdResult(ValidationResults results, ListTypes listType, int recordId, string externalId)
        {
            // A blank external ID is never checked, so any number of records may lack one.
            if (string.IsNullOrWhiteSpace(externalId))
            {
                return;
            }
            // Both lookups are scoped by the signed-in identity's name.
            string userName = SecurityFactory.GetSecurityBaseInstance().CurrentIdentity.Name;
            // If the record already holds this ID, it is not checked. For example, record 12 saved
            // again with "P-7" passes, but changing it to "P-8", held by another record, fails.
            // The comparison counts case.
            if (externalId != _appConfigDataAccess.GetExternalId((int)listType, recordId, userName)
                && _appConfigDataAccess.ExternalIDExists(externalId, (int)listType, userName))
            {
                results.AddResult(new ValidationResult("errExternalIDExists", externalId, "errExternalIDExists", null, null));
            }
        }

        #endregion

        #region Entity settings

        /// <summary>
        /// The settings in effect for an entity: each at the entity's own level, else the nearest level above it,
        /// else the application default; with getAntecedentValues the values of the levels above come too.
        /// </summary>
        public EntitySettings GetEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level,
            int entityId, bool getAntecedentValues = false)
        {
            // getAntecedentValues defaults to false, so by default only the values in effect come
            // back.
            return _appConfigDataAccess.GetEntitySettings(settingDefinitions, level, entityId, getAntecedentValues);
        }

        public EntitySettings GetEntitySettingsInEffectForCompany(IEnumerable<SettingDefinition> settingDefinitions, int companyId)
        {
            return GetEntitySettings(settingDefinitions, EntityHierarchyLevel.Company, companyId);
        }

        public IEntitySettings GetEntitySettingsInEffectForPatient(IEnumerable<SettingDefinition> settingDefinitions, int patientId)
        {
            return GetEntitySettings(settingDefinitions, EntityHierarchyLevel.Patient, patientId);
        }

        /// <summary>
        /// Removes the entity's own values of the settings, so that the values of the levels above it are in effect again.
        /// </summary>
        public void ResetEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level, int entityId)
        {
            // Only the entity's own rows go; the values of the levels above are untouched.
            _appConfigDataAccess.DeleteEntitySettings(settingDefinitions, level, entityId);
        }

        /// <summary>
        /// Stores the new and changed settings below the application level when each value is of its definition's type.
        /// </summary>
        public ValidationResults SaveEntitySettings(EntitySettings entitySettings)
        {
            // The validator is resolved on each call; when any value fails its type, nothing is
            // stored.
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
