using System;
using System.Collections.Generic;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.Settings;
using Encore.DataContainers.UserFields;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the installation's configuration.
    /// </summary>
    public interface IAppConfigDataAccess
    {
        /// <summary>The schema version the database records.</summary>
        string GetCurrentDatabaseVersion();

        /// <summary>The value of a system setting; null when it is not set.</summary>
        string GetSystemSetting(string name);

        Guid GetCompanyGuidById(int companyId);

        #region Company

        /// <summary>The name of the signed-in user's company.</summary>
        string GetCompanyName();

        /// <summary>The company of that name; 0 when there is none.</summary>
        int GetCompanyIdByName(string companyName);

        /// <summary>The highest company id.</summary>
        int GetLastCompanyId();

        /// <summary>Renames the signed-in user's company.</summary>
        void SetCompanyName(string companyName, string companyName2);

        /// <summary>The company's backup settings, else the installation's defaults.</summary>
        BackupSettingsData GetCompanyBackupSettings(int companyId);

        void SetCompanyBackupSettings(BackupSettingsData backupSettings);

        #endregion

        #region User-defined fields

        /// <summary>The company's own fields of a kind of record, by name.</summary>
        IDictionary<string, UserFieldDefinition> GetUserFieldDefinitions(int companyID, UserFieldDefinitionEntity entity);

        void AddUserFieldDefinition(int companyID, UserFieldDefinition ufd);

        /// <summary>Stores the changes of the company's field now named ufdName.</summary>
        void UpdateUserFieldDefinition(string ufdName, UserFieldDefinition ufd);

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

        /// <summary>Stores the new and changed settings.</summary>
        void SaveEntitySettings(EntitySettings entitySettings);
    }
}
