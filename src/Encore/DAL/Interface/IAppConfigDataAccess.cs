using System;
using System.Collections.Generic;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;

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
