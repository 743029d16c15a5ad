using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of the installation's configuration.
    /// </summary>
    public class AppConfigDataAccess : IAppConfigDataAccess
    {
        public string GetCurrentDatabaseVersion()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<string>("SELECT Version FROM SchemaVersion WHERE Id = 1");
            }
        }

        public string GetSystemSetting(string name)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<string>("SELECT Value FROM SystemSetting WHERE Name = @name", new { name });
            }
        }

        public Guid GetCompanyGuidById(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<Guid>("SELECT CompanyGuid FROM Company WHERE CompanyId = @companyId", new { companyId });
            }
        }

        #region Entity settings

        public EntitySettings GetEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level,
            int entityId, bool getAntecedentValues)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                List<Tuple<EntityHierarchyLevel, int>> chain = GetLevelChain(connection, level, entityId);
                var stored = connection.Query(
                    "SELECT Level, EntityId, SettingId, Value FROM EntitySetting WHERE SettingId IN @settingIds",
                    new { settingIds = settingDefinitions.Select(d => d.Id).ToArray() })
                    .Select(row => new EntitySetting
                    {
                        Definition = EntitySettingDefinitions.GetDefinitionById((int)row.SettingId),
                        Level = (EntityHierarchyLevel)(int)row.Level,
                        EntityId = (int)row.EntityId,
                        Value = (string)row.Value,
                        WasModified = false
                    })
                    .Where(s => chain.Contains(Tuple.Create(s.Level, s.EntityId)))
                    .ToList();

                EntitySettings settings = new EntitySettings();
                foreach (SettingDefinition definition in settingDefinitions)
                {
                    IEnumerable<EntitySetting> nearestFirst = stored.Where(s => s.Definition == definition)
                        .OrderBy(s => chain.IndexOf(Tuple.Create(s.Level, s.EntityId)));
                    settings.AddRange(getAntecedentValues ? nearestFirst : nearestFirst.Take(1));
                }
                return settings;
            }
        }

        /// <summary>
        /// The levels and entities whose settings an entity inherits, itself first, the application last.
        /// </summary>
        private static List<Tuple<EntityHierarchyLevel, int>> GetLevelChain(SqliteConnection connection, EntityHierarchyLevel level, int entityId)
        {
            var chain = new List<Tuple<EntityHierarchyLevel, int>>();
            switch (level)
            {
                case EntityHierarchyLevel.Patient:
                    chain.Add(Tuple.Create(EntityHierarchyLevel.Patient, entityId));
                    break;
                case EntityHierarchyLevel.User:
                    var user = connection.QuerySingleOrDefault("SELECT OfficeId, CompanyId FROM Users WHERE UserId = @entityId", new { entityId });
                    chain.Add(Tuple.Create(EntityHierarchyLevel.User, entityId));
                    if (user != null)
                    {
                        chain.Add(Tuple.Create(EntityHierarchyLevel.Office, (int)user.OfficeId));
                        chain.Add(Tuple.Create(EntityHierarchyLevel.Company, (int)user.CompanyId));
                    }
                    break;
                case EntityHierarchyLevel.Office:
                    chain.Add(Tuple.Create(EntityHierarchyLevel.Office, entityId));
                    chain.Add(Tuple.Create(EntityHierarchyLevel.Company,
                        connection.ExecuteScalar<int>("SELECT CompanyId FROM Office WHERE OfficeId = @entityId", new { entityId })));
                    break;
                case EntityHierarchyLevel.Company:
                    chain.Add(Tuple.Create(EntityHierarchyLevel.Company, entityId));
                    break;
            }
            chain.Add(Tuple.Create(EntityHierarchyLevel.Application, 0));
            return chain;
        }

        public void SaveEntitySettings(EntitySettings entitySettings)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                foreach (EntitySetting setting in entitySettings.Where(s => s.IsNew || s.WasModified))
                {
                    connection.Execute(
                        "INSERT OR REPLACE INTO EntitySetting (Level, EntityId, SettingId, Value) VALUES (@level, @entityId, @settingId, @value)",
                        new { level = (int)setting.Level, entityId = setting.EntityId, settingId = setting.Definition.Id, value = setting.Value },
                        transaction);
                }
                transaction.Commit();
                foreach (EntitySetting setting in entitySettings)
                {
                    setting.IsNew = false;
                    setting.WasModified = false;
                }
            }
        }

        #endregion
    }
}
