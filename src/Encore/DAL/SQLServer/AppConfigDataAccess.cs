/*
 * Reads and writes an installation's configuration through Dapper queries on SQLite: schema
 * version, system settings, company names and backup settings, insurance providers, physicians,
 * sleep labs, list external IDs, user- and system-defined fields and hierarchical entity settings.
 * Each public method opens its own connection from EncoreDatabase and disposes it before
 * returning, so no two calls share a transaction. Most queries are scoped to the signed-in user's
 * company through CurrentCompanyId; others take the company as an argument or derive it from a
 * user name. Entity settings resolve through a chain of levels built by GetLevelChain, nearest
 * level first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.Insurance;
using Encore.DataContainers.People;
using Encore.DataContainers.Settings;
using Encore.DataContainers.UserFields;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Only some methods scope by CurrentCompanyId; the others use the company id or user name they
    /// are given, or the ids held by the objects passed in.
    /// </summary>
    public class AppConfigDataAccess : IAppConfigDataAccess
    {
        public string GetCurrentDatabaseVersion()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Dapper's ExecuteScalar gives null here when the SchemaVersion table has no row
                // with Id 1.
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

        #region Company

        private static int CurrentCompanyId
        {
            // Read on every use, so each query follows whichever user is signed in at the time of
            // the call.
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID; }
        }

        public string GetCompanyName()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<string>("SELECT Name FROM Company WHERE CompanyId = @companyId", new { companyId = CurrentCompanyId });
            }
        }

        public int GetCompanyIdByName(string companyName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Gives 0 when no company has that exact name; when several share it, the first
                // row SQLite returns wins.
                return connection.ExecuteScalar<int>("SELECT CompanyId FROM Company WHERE Name = @companyName", new { companyName });
            }
        }

        public int GetLastCompanyId()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // MAX over an empty table yields NULL, which ExecuteScalar<int> turns into 0.
                return connection.ExecuteScalar<int>("SELECT MAX(CompanyId) FROM Company");
            }
        }

        public void SetCompanyName(string companyName, string companyName2)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Company SET Name = @companyName, Name2 = @companyName2 WHERE CompanyId = @companyId",
                    new { companyName, companyName2, companyId = CurrentCompanyId });
            }
        }

        public BackupSettingsData GetCompanyBackupSettings(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Rows for both the company and company 0 are fetched and sorted descending, so
                // the company's own row comes first and company 0's row is the fallback.
                // QueryFirst throws when neither exists.
                BackupSettingsData settings = connection.QueryFirst<BackupSettingsData>(
                    @"SELECT CompanyId, BackupEnabled, BackupPath, IntervalDays, BackupHour, CopiesToKeep FROM CompanyBackupSettings
                      WHERE CompanyId IN (@companyId, 0) ORDER BY CompanyId DESC",
                    new { companyId });
                // Overwritten because the row read may be company 0's; for example, asking for
                // company 5 with no row of its own yields company 0's values labelled as company
                // 5, so saving them back creates a row for 5.
                settings.CompanyId = companyId;
                return settings;
            }
        }

        public void SetCompanyBackupSettings(BackupSettingsData backupSettings)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Stores under the CompanyId held by the object, not the signed-in company. INSERT
                // OR REPLACE deletes a row that clashes on a uniqueness constraint before
                // inserting.
                connection.Execute(
                    @"INSERT OR REPLACE INTO CompanyBackupSettings (CompanyId, BackupEnabled, BackupPath, IntervalDays, BackupHour, CopiesToKeep)
                      VALUES (@CompanyId, @BackupEnabled, @BackupPath, @IntervalDays, @BackupHour, @CopiesToKeep)",
                    backupSettings);
            }
        }

        #endregion

        #region Insurance providers, physicians and sleep labs

        /// <summary>
        /// Shared select list so every provider read maps the same columns onto InsurancePlan.
        /// </summary>
        private const string ProviderColumns = "ProviderId, Name, Address, City, State, PostalCode, Phone, ExternalId, IsActive";

        public InsurancePlan GetInsuranceProvider(int insuranceProviderId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The company filter makes a provider of another company read as null.
                // QuerySingleOrDefault throws if more than one row matches.
                return connection.QuerySingleOrDefault<InsurancePlan>(
                    "SELECT " + ProviderColumns + " FROM InsuranceProvider WHERE ProviderId = @insuranceProviderId AND CompanyId = @companyId",
                    new { insuranceProviderId, companyId = CurrentCompanyId });
            }
        }

        public void AddInsuranceProvider(InsurancePlan insuranceProvider)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // RETURNING gives the new row's key, which is written back onto the object. The
                // row always goes to the signed-in company, whatever company the object names.
                insuranceProvider.ProviderId = connection.ExecuteScalar<int>(
                    @"INSERT INTO InsuranceProvider (CompanyId, Name, Address, City, State, PostalCode, Phone, ExternalId, IsActive)
                      VALUES (@companyId, @Name, @Address, @City, @State, @PostalCode, @Phone, @ExternalId, @IsActive) RETURNING ProviderId",
                    new { companyId = CurrentCompanyId, insuranceProvider.Name, insuranceProvider.Address, insuranceProvider.City, insuranceProvider.State,
                          insuranceProvider.PostalCode, insuranceProvider.Phone, insuranceProvider.ExternalId, insuranceProvider.IsActive });
            }
        }

        public void SetInsuranceProvider(InsurancePlan insuranceProvider)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // When the provider belongs to another company, no row matches and the call
                // changes nothing without reporting it.
                connection.Execute(
                    @"UPDATE InsuranceProvider SET Name = @Name, Address = @Address, City = @City, State = @State, PostalCode = @PostalCode,
                             Phone = @Phone, ExternalId = @ExternalId, IsActive = @IsActive
                      WHERE ProviderId = @ProviderId AND CompanyId = @companyId",
                    new { companyId = CurrentCompanyId, insuranceProvider.ProviderId, insuranceProvider.Name, insuranceProvider.Address, insuranceProvider.City,
                          insuranceProvider.State, insuranceProvider.PostalCode, insuranceProvider.Phone, insuranceProvider.ExternalId, insuranceProvider.IsActive });
            }
        }

        public Physician GetPhysician(int physicianId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // QueryPhysicians in UserDataAccess supplies the select; only the filter is given
                // here. SingleOrDefault yields null when nothing matches and throws when several
                // rows do.
                return UserDataAccess.QueryPhysicians(connection, "WHERE ph.PersonId = @physicianId AND ph.CompanyId = @companyId",
                    new { physicianId, companyId = CurrentCompanyId }).SingleOrDefault();
            }
        }

        public void AddPhysician(Physician physician)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The Person row is inserted first, and last_insert_rowid() makes the Physician
                // row share its key. Only ids and company are stored here.
                physician.AssociatedPerson.Id = connection.ExecuteScalar<int>(
                    @"INSERT INTO Person (CompanyId) VALUES (@companyId);
                      INSERT INTO Physician (PersonId, CompanyId) VALUES (last_insert_rowid(), @companyId) RETURNING PersonId",
                    new { companyId = CurrentCompanyId });
            }
            // Called after the first connection is disposed; it fills in the names, address and
            // contact details the insert left empty, so an added physician needs the same non-null
            // Address and ContactMethods as an update.
            UpdatePhysician(physician);
        }

        public void UpdatePhysician(Physician physician)
        {
            AddressDC address = physician.Address;
            ContactMethods contact = physician.ContactMethods;
            // Built before the connection opens; a null Address, ContactMethods or
            // AssociatedPerson throws here with no change stored.
            var parameters = new
            {
                personId = physician.AssociatedPerson.Id, companyId = CurrentCompanyId, physician.AssociatedPerson.FirstName,
                physician.AssociatedPerson.LastName, physician.Title, physician.GroupPractice, physician.ExternalId, physician.IsActive,
                address.Street1, address.Street2, address.City, address.State, address.PostalCode, address.Country,
                phone = contact.GetValueOrDefault(ContactMethodType.Phone), fax = contact.GetValueOrDefault(ContactMethodType.Fax),
                email = contact.GetValueOrDefault(ContactMethodType.Email)
            };
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Two updates in one command, both bound to the same person and company. A
                // physician of another company matches neither.
                connection.Execute(
                    @"UPDATE Person SET FirstName = @FirstName, LastName = @LastName WHERE PersonId = @personId AND CompanyId = @companyId;
                      UPDATE Physician SET Title = @Title, GroupPractice = @GroupPractice, ExternalId = @ExternalId, IsActive = @IsActive,
                             Street1 = @Street1, Street2 = @Street2, City = @City, State = @State, PostalCode = @PostalCode, Country = @Country,
                             Phone = @phone, Fax = @fax, Email = @email
                      WHERE PersonId = @personId AND CompanyId = @companyId;",
                    parameters);
            }
        }

        public Office GetSleepLab(int sleepLabId)
        {
            // Hides sleep labs flagged as deleted.
            return QuerySleepLab(sleepLabId, " AND IsDeleted = 0");
        }

        public Office GetSleepLabWithDeletedState(int sleepLabId)
        {
            // The empty condition lets deleted sleep labs be read too.
            return QuerySleepLab(sleepLabId, string.Empty);
        }

        private Office QuerySleepLab(int sleepLabId, string stateCondition)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Multi-mapping splits the row at the second SleepLabId column. Id, CompanyId,
                // FacilityName and the constant Type fill the Office; SleepLabId and the address
                // columns fill the AddressDC. SleepLabId is selected twice, once aliased as Id and
                // once as the split marker.
                return connection.Query<Office, AddressDC, Office>(
                    @"SELECT SleepLabId AS Id, CompanyId, Name AS FacilityName, @sleepCenter AS Type,
                             SleepLabId, Street1, Street2, City, State, PostalCode, Country
                      FROM SleepLab WHERE SleepLabId = @sleepLabId AND CompanyId = @companyId" + stateCondition,
                    (office, address) =>
                    {
                        // Attaches the separately mapped address, since Dapper builds the two
                        // objects independently.
                        office.OfficeAddress = address;
                        return office;
                    },
                    new { sleepLabId, companyId = CurrentCompanyId, sleepCenter = (int)OfficeTypes.SleepCenter }, splitOn: "SleepLabId").SingleOrDefault();
            }
        }

        public int AddSleepLab(Office sleepLab)
        {
            // A blank or whitespace name stores nothing and returns -1 in place of an id.
            if (string.IsNullOrWhiteSpace(sleepLab.FacilityName))
            {
                return -1;
            }
            // A missing address stores the default values of a new AddressDC instead of throwing.
            AddressDC address = sleepLab.OfficeAddress ?? new AddressDC();
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Both the company and the new key are written back onto the object, so the
                // caller's instance matches the stored row.
                sleepLab.CompanyId = CurrentCompanyId;
                sleepLab.Id = connection.ExecuteScalar<int>(
                    @"INSERT INTO SleepLab (CompanyId, Name, Street1, Street2, City, State, PostalCode, Country)
                      VALUES (@CompanyId, @FacilityName, @Street1, @Street2, @City, @State, @PostalCode, @Country) RETURNING SleepLabId",
                    new { sleepLab.CompanyId, sleepLab.FacilityName, address.Street1, address.Street2, address.City, address.State, address.PostalCode, address.Country });
                return sleepLab.Id;
            }
        }

        public void SetSleepLab(Office sleepLab)
        {
            // As in AddSleepLab, a missing address stores a new AddressDC's default values. The
            // IsDeleted flag is left as it is.
            AddressDC address = sleepLab.OfficeAddress ?? new AddressDC();
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute(
                    @"UPDATE SleepLab SET Name = @FacilityName, Street1 = @Street1, Street2 = @Street2, City = @City, State = @State,
                             PostalCode = @PostalCode, Country = @Country
                      WHERE SleepLabId = @Id AND CompanyId = @companyId",
                    new { sleepLab.Id, companyId = CurrentCompanyId, sleepLab.FacilityName, address.Street1, address.Street2, address.City,
                          address.State, address.PostalCode, address.Country });
            }
        }

        public bool ExternalIDExists(string externalID, int listTypeID, string userName)
        {
            string table, idColumn, nameExpression;
            // ListDataAccess maps the list type to its table and id column.
            ListDataAccess.GetListTable((ListTypes)listTypeID, out table, out idColumn, out nameExpression);
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The listType and companyId parameters are supplied for the condition
                // ListCondition adds. The company comes from the user name given, not from the
                // signed-in user.
                return connection.ExecuteScalar<bool>(
                    "SELECT EXISTS (SELECT 1 FROM " + table + " WHERE " + ListDataAccess.ListCondition((ListTypes)listTypeID) +
                    " AND ExternalId = @externalID)",
                    new { externalID, listType = listTypeID, companyId = CompanyIdOf(connection, userName) });
            }
        }

        public string GetExternalId(int listTypeID, int recordId, string userName)
        {
            string table, idColumn, nameExpression;
            ListDataAccess.GetListTable((ListTypes)listTypeID, out table, out idColumn, out nameExpression);
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Yields null when the record does not exist or does not meet the list condition.
                return connection.ExecuteScalar<string>(
                    "SELECT ExternalId FROM " + table + " WHERE " + ListDataAccess.ListCondition((ListTypes)listTypeID) + " AND " + idColumn + " = @recordId",
                    new { recordId, listType = listTypeID, companyId = CompanyIdOf(connection, userName) });
            }
        }

        private static int CompanyIdOf(SqliteConnection connection, string userName)
        {
            // Gives 0 for an unknown user name, so the list condition then runs against company 0.
            return connection.ExecuteScalar<int>("SELECT CompanyId FROM Users WHERE UserName = @userName", new { userName });
        }

        #endregion

        #region User-defined fields

        public IDictionary<string, UserFieldDefinition> GetUserFieldDefinitions(int companyID, UserFieldDefinitionEntity entity)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Keyed by Name, so two definitions of the same company and entity with one name
                // make ToDictionary throw.
                return connection.Query<UserFieldDefinition>(
                    "SELECT KeyGuid, CompanyId, Entity, Name, DefaultValue FROM UserFieldDefinition WHERE CompanyId = @companyID AND Entity = @entity ORDER BY Name",
                    new { companyID, entity = (int)entity }).ToDictionary(d => d.Name);
            }
        }

        public void AddUserFieldDefinition(int companyID, UserFieldDefinition ufd)
        {
            // The definition is bound to the company given, overriding whatever company it held; a
            // new key is made only when none is set.
            ufd.CompanyId = companyID;
            if (ufd.KeyGuid == Guid.Empty)
            {
                ufd.KeyGuid = Guid.NewGuid();
            }
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute(
                    "INSERT INTO UserFieldDefinition (KeyGuid, CompanyId, Entity, Name, DefaultValue) VALUES (@KeyGuid, @CompanyId, @Entity, @Name, @DefaultValue)",
                    new { ufd.KeyGuid, ufd.CompanyId, Entity = (int)ufd.Entity, ufd.Name, ufd.DefaultValue });
            }
        }

        public void UpdateUserFieldDefinition(string ufdName, UserFieldDefinition ufd)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Matches on the old name and the definition's own CompanyId, which lets a rename
                // go through; with an unknown old name nothing changes.
                connection.Execute(
                    "UPDATE UserFieldDefinition SET Name = @Name, DefaultValue = @DefaultValue WHERE CompanyId = @CompanyId AND Name = @ufdName",
                    new { ufd.Name, ufd.DefaultValue, ufd.CompanyId, ufdName });
            }
        }

        public void DeleteUserFieldDefinition(int companyID, string ufdName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Values are deleted before their definitions because the subquery finds their
                // keys through the definition rows; the other order would leave the values
                // orphaned.
                connection.Execute(
                    @"DELETE FROM UserFieldValue WHERE KeyGuid IN (SELECT KeyGuid FROM UserFieldDefinition WHERE CompanyId = @companyID AND Name = @ufdName);
                      DELETE FROM UserFieldDefinition WHERE CompanyId = @companyID AND Name = @ufdName;",
                    new { companyID, ufdName });
            }
        }

        public IList<SystemFieldDefinition> GetSystemFieldDefinitions(int companyID, UserFieldDefinitionEntity entity)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Company 0's rows are the base list; a company row with the same entity and field
                // overrides only the default value. For example, base default A with a company 7
                // override B gives B for company 7, and A when there is no override or its value
                // is NULL. Each result reports the requested company id.
                return connection.Query<SystemFieldDefinition>(
                    @"SELECT @companyID AS CompanyId, d.Entity, d.FieldName, COALESCE(c.DefaultValue, d.DefaultValue) AS DefaultValue
                      FROM SystemFieldDefinition d
                      LEFT JOIN SystemFieldDefinition c ON c.CompanyId = @companyID AND c.Entity = d.Entity AND c.FieldName = d.FieldName
                      WHERE d.CompanyId = 0 AND d.Entity = @entity ORDER BY d.FieldName",
                    new { companyID, entity = (int)entity }).ToList();
            }
        }

        public void UpdateSystemFieldDefinition(SystemFieldDefinition systemFieldDef)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Written under the object's CompanyId; with 0 it changes the base default that
                // every company without its own override sees.
                connection.Execute(
                    "INSERT OR REPLACE INTO SystemFieldDefinition (CompanyId, Entity, FieldName, DefaultValue) VALUES (@CompanyId, @Entity, @FieldName, @DefaultValue)",
                    new { systemFieldDef.CompanyId, Entity = (int)systemFieldDef.Entity, systemFieldDef.FieldName, systemFieldDef.DefaultValue });
            }
        }

        public void SetUserDefinedFieldValues(string userName, UserFieldDefinitionEntity entity, int personID, IDictionary<string, object> keyguidValuePairs)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                foreach (KeyValuePair<string, object> pair in keyguidValuePairs)
                {
                    // Each key must be a guid string, or new Guid throws, and pairs written before
                    // the failure stay stored, since each pair is its own statement. The value is
                    // converted with the invariant culture so that, for example, 1.5 is stored as
                    // 1.5 rather than 1,5. Dapper's datetime('now') is UTC in SQLite.
                    connection.Execute(
                        @"INSERT OR REPLACE INTO UserFieldValue (KeyGuid, PersonId, Entity, Value, ModifiedBy, Modified)
                          VALUES (@keyGuid, @personID, @entity, @value, @userName, datetime('now'))",
                        new { keyGuid = new Guid(pair.Key), personID, entity = (int)entity, value = Convert.ToString(pair.Value, CultureInfo.InvariantCulture), userName });
                }
            }
        }

        #endregion

        #region Entity settings

        public EntitySettings GetEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level,
            int entityId, bool getAntecedentValues)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The entity itself first, then each level it inherits from, ending at the
                // application.
                List<Tuple<EntityHierarchyLevel, int>> chain = GetLevelChain(connection, level, entityId);
                // Fetches every stored value of the requested settings at any level and entity,
                // then keeps only those on this entity's chain. Tuple equality is structural, so
                // Contains compares level and id.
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
                    // Equality with the passed definition works only when GetDefinitionById
                    // returns objects that compare equal to those passed in. Sorting by position
                    // in the chain puts the nearest level first.
                    IEnumerable<EntitySetting> nearestFirst = stored.Where(s => s.Definition == definition)
                        .OrderBy(s => chain.IndexOf(Tuple.Create(s.Level, s.EntityId)));
                    // With getAntecedentValues every inherited value is kept, nearest first;
                    // otherwise only the effective one. For patient 12 with clinician 3, office 4
                    // and company 5, values stored at office 4 and the application give the office
                    // value alone, or both with the office first. A definition with no stored
                    // value adds nothing.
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
            // Both patient and user chains add their own level before the lookup result is
            // checked, so an unknown patient or user still yields itself followed by the
            // application.
            var chain = new List<Tuple<EntityHierarchyLevel, int>>();
            switch (level)
            {
                case EntityHierarchyLevel.Patient:
                    // a patient inherits from its clinician (the caregiver), its office and its company
                    var patient = connection.QuerySingleOrDefault("SELECT ClinicianId, OfficeId, CompanyId FROM Patient WHERE PatientId = @entityId", new { entityId });
                    chain.Add(Tuple.Create(EntityHierarchyLevel.Patient, entityId));
                    if (patient != null)
                    {
                        // A patient without a clinician skips the user level and inherits straight
                        // from its office.
                        if (patient.ClinicianId != null)
                        {
                            chain.Add(Tuple.Create(EntityHierarchyLevel.User, (int)patient.ClinicianId));
                        }
                        chain.Add(Tuple.Create(EntityHierarchyLevel.Office, (int)patient.OfficeId));
                        chain.Add(Tuple.Create(EntityHierarchyLevel.Company, (int)patient.CompanyId));
                    }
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
                    // An unknown office yields company 0, as ExecuteScalar<int> gives 0 when there
                    // is no row.
                    chain.Add(Tuple.Create(EntityHierarchyLevel.Company,
                        connection.ExecuteScalar<int>("SELECT CompanyId FROM Office WHERE OfficeId = @entityId", new { entityId })));
                    break;
                case EntityHierarchyLevel.Company:
                    chain.Add(Tuple.Create(EntityHierarchyLevel.Company, entityId));
                    break;
            }
            // Added for every level, including levels the switch has no case for, so application
            // defaults always end the chain.
            chain.Add(Tuple.Create(EntityHierarchyLevel.Application, 0));
            return chain;
        }

        public void DeleteEntitySettings(IEnumerable<SettingDefinition> settingDefinitions, EntityHierarchyLevel level, int entityId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Removes values only at this exact level and entity; inherited values from higher
                // levels show through again on the next read.
                connection.Execute("DELETE FROM EntitySetting WHERE Level = @level AND EntityId = @entityId AND SettingId IN @settingIds",
                    new { level = (int)level, entityId, settingIds = settingDefinitions.Select(d => d.Id).ToArray() });
            }
        }

        public void SaveEntitySettings(EntitySettings entitySettings)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // the application defaults are not changed here
                foreach (EntitySetting setting in entitySettings.Where(s => (s.IsNew || s.WasModified) && s.Level != EntityHierarchyLevel.Application))
                {
                    // Only new or modified values are written, each replacing any stored value for
                    // the same level, entity and setting.
                    connection.Execute(
                        "INSERT OR REPLACE INTO EntitySetting (Level, EntityId, SettingId, Value) VALUES (@level, @entityId, @settingId, @value)",
                        new { level = (int)setting.Level, entityId = setting.EntityId, settingId = setting.Definition.Id, value = setting.Value });
                }
                // Flags are cleared on every setting, including unchanged and application-level
                // ones that were not written, so a later save will not write them. If a write
                // above throws, no flags are cleared.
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
