using System;
using System.Collections.Generic;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.Insurance;
using Encore.DataContainers.People;
using Encore.DataContainers.Settings;
using Encore.DataContainers.UserFields;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the installation's settings, companies, and the providers, physicians, sleep
    /// labs, user-defined fields and entity settings of a company.
    /// </summary>
    public interface IAppConfigDataAccess
    {
        string GetCurrentDatabaseVersion();

        /// <summary>The value of a system setting; null when it is not set.</summary>
        string GetSystemSetting(string name);

        /// <summary>
        /// Takes the company id, unlike the Company region below, where most members work on the
        /// signed-in user's company. A Guid is a value type, so a missing company cannot come back
        /// as null.
        /// </summary>
        Guid GetCompanyGuidById(int companyId);

        #region Company

        /// <summary>The name of the signed-in user's company.</summary>
        string GetCompanyName();

        /// <summary>The company of that name; 0 when there is none.</summary>
        int GetCompanyIdByName(string companyName);

        /// <summary>
        /// Returns a plain id; GetCompanyIdByName uses 0 for no company.
        /// </summary>
        int GetLastCompanyId();

        /// <summary>Renames the signed-in user's company.</summary>
        void SetCompanyName(string companyName, string companyName2);

        /// <summary>The company's backup settings, else the installation's defaults.</summary>
        BackupSettingsData GetCompanyBackupSettings(int companyId);

        /// <summary>
        /// No company id is passed, so the settings object itself has to name the company. Defaults
        /// from GetCompanyBackupSettings come back in the same type.
        /// </summary>
        void SetCompanyBackupSettings(BackupSettingsData backupSettings);

        #endregion

        #region Insurance providers, physicians and sleep labs of the signed-in user's company

        /// <summary>A provider; null when there is none.</summary>
        InsurancePlan GetInsuranceProvider(int insuranceProviderId);

        /// <summary>Stores a new provider and sets its id.</summary>
        void AddInsuranceProvider(InsurancePlan insuranceProvider);

        /// <summary>
        /// Counterpart of AddInsuranceProvider for a provider that already has an id.
        /// </summary>
        void SetInsuranceProvider(InsurancePlan insuranceProvider);

        /// <summary>A physician; null when there is none.</summary>
        Physician GetPhysician(int physicianId);

        /// <summary>Stores a new physician and sets the id of its person.</summary>
        void AddPhysician(Physician physician);

        /// <summary>
        /// Counterpart of AddPhysician; the physician carries the person id that AddPhysician set.
        /// </summary>
        void UpdatePhysician(Physician physician);

        /// <summary>A sleep lab that is not deleted; null when there is none.</summary>
        Office GetSleepLab(int sleepLabId);

        /// <summary>A sleep lab, deleted or not; null when there is none.</summary>
        Office GetSleepLabWithDeletedState(int sleepLabId);

        /// <summary>Stores a new sleep lab, sets its id and returns it; -1 without a name.</summary>
        int AddSleepLab(Office sleepLab);

        /// <summary>
        /// Counterpart of AddSleepLab, which refuses a lab without a name with -1.
        /// </summary>
        void SetSleepLab(Office sleepLab);

        /// <summary>True when a record of the list (a ListTypes value) in the user's company has the external ID.</summary>
        bool ExternalIDExists(string externalID, int listTypeID, string userName);

        /// <summary>The external ID of a record of the list in the user's company; null when it has none.</summary>
        string GetExternalId(int listTypeID, int recordId, string userName);

        #endregion

        #region User-defined fields

        /// <summary>The company's own fields of a kind of record, by name.</summary>
        IDictionary<string, UserFieldDefinition> GetUserFieldDefinitions(int companyID, UserFieldDefinitionEntity entity);

        /// <summary>
        /// Takes the company here. UpdateUserFieldDefinition takes none and finds the field by
        /// name, so a field's name is its key within a company, as in GetUserFieldDefinitions.
        /// </summary>
        void AddUserFieldDefinition(int companyID, UserFieldDefinition ufd);

        /// <summary>Stores the changes of the company's field now named ufdName.</summary>
        void UpdateUserFieldDefinition(string ufdName, UserFieldDefinition ufd);

        /// <summary>
        /// Deletes by company and name, the same key GetUserFieldDefinitions uses.
        /// </summary>
        void DeleteUserFieldDefinition(int companyID, string ufdName);

        /// <summary>Encore's own fields of a kind of record with the company's default values.</summary>
        IList<SystemFieldDefinition> GetSystemFieldDefinitions(int companyID, UserFieldDefinitionEntity entity);

        /// <summary>Stores the company's default value of a system field.</summary>
        void UpdateSystemFieldDefinition(SystemFieldDefinition systemFieldDef);

        /// <summary>Stores a person's values of user-defined fields, keyed by the fields' key guids.</summary>
        void SetUserDefinedFieldValues(string userName, UserFieldDefinitionEntity entity, int personID, IDictionary<string, object> keyguidValuePairs);

        #endregion

        /// <summary>
        /// The settings in effect for an entity: each at the entity's own level, else the nearest level above,
        /// else the application default; with getAntecedentValues the values of the levels above come too, nearest first.
        /// </summary>
        EntitySettings GetEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level,
            int entityId, bool getAntecedentValues);

        /// <summary>Removes the entity's own values of the settings.</summary>
        void DeleteEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level, int entityId);

        /// <summary>Stores the new and changed settings; application defaults are left as they are.</summary>
        void SaveEntitySettings(EntitySettings entitySettings);
    }
}
