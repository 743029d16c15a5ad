/*
 * Runs CompanyManagementFacade against a shared test database. Most tests first sign in as the
 * administrator of a new company, so the facade acts on the signed-in user's company. Results are
 * then checked two ways: through the facade's own getters, and by direct SQL on the Company,
 * AuditLog and UserFieldValue tables. Audit rows are counted per action and company, so each test
 * can check how many entries its changes wrote. Facade calls depend on whoever authenticated last,
 * so within a test the order of sign-ins and calls matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Encore.DataContainers.UserFields;
using Encore.Exception;
using Xunit;

namespace Encore.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, and every class here shares the
    /// database and the signed-in user.
    /// </summary>
    [Collection("Database")]
    public class CompanyManagementFacadeTests
    {
        /// <summary>
        /// Passes the UserAction as its number, which the AuditLog column is compared with. The
        /// count covers only one company. Since most tests sign in to a new company, the counts
        /// they assert start from that company's first change.
        /// </summary>
        private static int AuditCount(UserAction action, int companyId)
        {
            return DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE UserAction = @action AND CompanyId = @companyId",
                new { action = (int)action, companyId });
        }

        [Fact]
        public void CompanyNameIsReadAndChangedUnlessAnotherCompanyHasIt()
        {
            // The id returned is the new company's, and GetLastCompanyId is asserted to equal it.
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            string name = CompanyManagementFacade.GetCompanyName();
            Assert.Equal(companyId, CompanyManagementFacade.GetCompanyIdByName(name));
            Assert.Equal(companyId, CompanyManagementFacade.GetLastCompanyId());
            // A name no company has gives 0 rather than an exception.
            Assert.Equal(0, CompanyManagementFacade.GetCompanyIdByName(DatabaseFixture.UniqueName("Nobody ")));

            string newName = DatabaseFixture.UniqueName("Renamed ");
            Assert.True(CompanyManagementFacade.SetCompanyName(newName, "Sleep services").IsValid);
            Assert.Equal(newName, CompanyManagementFacade.GetCompanyName());
            // SetCompanyName's second argument is stored in the Company table's Name2 column.
            Assert.Equal("Sleep services", DatabaseFixture.Sql<string>("SELECT Name2 FROM Company WHERE CompanyId = @companyId", new { companyId }));
            // keeping the company's own name is no clash
            Assert.True(CompanyManagementFacade.SetCompanyName(newName, string.Empty).IsValid);
            // Two renames give two audit entries, and setting the same name again still counts as
            // one of them.
            Assert.Equal(2, AuditCount(UserAction.ChangeCompanyInfo, companyId));

            // A name another company already holds gives exactly one result, keyed
            // errCompanyNameExists, and the company keeps its name.
            Assert.Equal(new[] { "errCompanyNameExists" },
                CompanyManagementFacade.SetCompanyName("Encore Sleep Care", string.Empty).Select(r => r.Key));
            Assert.Equal(newName, CompanyManagementFacade.GetCompanyName());
        }

        [Fact]
        public void NameAndSettingsAreSavedTogetherOrNotAtAll()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            var definitions = new[] { EntitySettingDefinitions.MinHoursPerDay };
            EntitySettings settings = new EntitySettings();
            // Sets MinHoursPerDay to 6 at company level. The same settings object is used again
            // further down with a bad value.
            settings.AddOrUpdateEntitySetting(6, companyId, EntitySettingDefinitions.MinHoursPerDay, EntityHierarchyLevel.Company);
            string newName = DatabaseFixture.UniqueName("Together ");

            Assert.True(CompanyManagementFacade.SetCompanyNameAndSettings(newName, string.Empty, settings).IsValid);
            Assert.Equal(newName, CompanyManagementFacade.GetCompanyName());
            // The saved value is read back through AppConfigFacade as the setting in effect for
            // the company, so this checks the stored setting, not the object passed in.
            Assert.Equal(6, AppConfigFacade.Factory().GetEntitySettingsInEffectForCompany(definitions, companyId).Single().GetValue<int>());

            // a setting without a definition makes the save throw: the new name is rolled back with it
            EntitySettings broken = new EntitySettings { new EntitySetting { Definition = null, Level = EntityHierarchyLevel.Company, EntityId = companyId, IsNew = true } };
            // ThrowsAny accepts any exception type. The check after it shows the name change in
            // the same call did not persist.
            Assert.ThrowsAny<System.Exception>(() => CompanyManagementFacade.SetCompanyNameAndSettings(DatabaseFixture.UniqueName("Lost "), string.Empty, broken));
            Assert.Equal(newName, CompanyManagementFacade.GetCompanyName());
            // Still one entry, from the first save: the rolled-back call left no audit row.
            Assert.Equal(1, AuditCount(UserAction.ChangeCompanyInfo, companyId));

            // A non-numeric value for an int setting gives a validation result, keyed by the
            // setting's name, rather than an exception. The value stored earlier (6) stays in
            // effect.
            settings.AddOrUpdateEntitySetting("six", companyId, EntitySettingDefinitions.MinHoursPerDay, EntityHierarchyLevel.Company);
            Assert.Equal(new[] { "MinHoursPerDay" },
                CompanyManagementFacade.SetCompanyNameAndSettings(DatabaseFixture.UniqueName("Again "), string.Empty, settings).Select(r => r.Key));
            Assert.Equal(6, AppConfigFacade.Factory().GetEntitySettingsInEffectForCompany(definitions, companyId).Single().GetValue<int>());
        }

        [Fact]
        public void BackupSettingsAreValidatedAndStored()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            BackupSettingsData settings = CompanyManagementFacade.GetCompanyBackupSettings(companyId);
            Assert.Equal(companyId, settings.CompanyId);
            Assert.False(settings.BackupEnabled);
            // A company with no stored backup settings reads as disabled, keeping 7 copies.
            Assert.Equal(7, settings.CopiesToKeep);

            settings.BackupEnabled = true;
            settings.BackupPath = string.Empty;
            settings.IntervalDays = 0;
            settings.BackupHour = 24;
            settings.CopiesToKeep = 100;
            // Each bad value gives its own key, in this order: an empty path (when enabled), an
            // interval of 0 days, hour 24 and 100 copies. The values accepted below (7 days, hour
            // 23, 4 copies) bound the valid side.
            Assert.Equal(new[] { "errBackupPathRequired", "errBackupIntervalInvalid", "errBackupHourInvalid", "errBackupCopiesInvalid" },
                CompanyManagementFacade.SetCompanyBackupSettings(settings).Select(r => r.Key));
            // A failed save stores nothing, so backup stays disabled.
            Assert.False(CompanyManagementFacade.GetCompanyBackupSettings(companyId).BackupEnabled);

            settings.BackupPath = "/var/backups/encore";
            settings.IntervalDays = 7;
            settings.BackupHour = 23;
            settings.CopiesToKeep = 4;
            Assert.True(CompanyManagementFacade.SetCompanyBackupSettings(settings).IsValid);
            BackupSettingsData stored = CompanyManagementFacade.GetCompanyBackupSettings(companyId);
            Assert.True(stored.BackupEnabled);
            Assert.Equal("/var/backups/encore", stored.BackupPath);
            Assert.Equal(7, stored.IntervalDays);
            Assert.Equal(4, stored.CopiesToKeep);
            // One entry after one failed and one successful save: only the successful save is
            // audited.
            Assert.Equal(1, AuditCount(UserAction.ChangeCompanyInfo, companyId));
        }

        [Fact]
        public void GridViewsAreSavedMadeDefaultAndDeleted()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            Assert.Equal(new[] { NLMSupportedGrids.PatientSearch, NLMSupportedGrids.UserSearch, NLMSupportedGrids.OfficeSearch },
                CompanyManagementFacade.GetNamedListManagementSupportedGrids());
            GridSettings grid = CompanyManagementFacade.GetGridSettings("PatientSearch");
            Assert.Contains("LastUploadDate", grid.AvailableColumns);
            GridView builtIn = CompanyManagementFacade.GetDefaultGridView("PatientSearch");
            // With no company default chosen, the default is the built-in view's id.
            Assert.Equal(CompanyManagementFacade.GetCompanyGridViewDefault(NLMSupportedGrids.PatientSearch), builtIn.GridViewID);

            GridView view = new GridView
            {
                GridViewName = "Non-compliant first",
                GridViewType = GridViewType.Company,
                GridViewOwner = companyId,
                Settings = grid,
                Columns = new List<string> { "LastName", "Compliant" },
                SortColumn = "Compliant"
            };
            // A new view gets a new positive id, and the save writes one AddNewGridView entry.
            int viewId = CompanyManagementFacade.SaveGridView(view);
            Assert.True(viewId > 0);
            Assert.Equal(1, AuditCount(UserAction.AddNewGridView, companyId));
            IDictionary<int, string> available = CompanyManagementFacade.GetAvailableCompanyGridViews("PatientSearch");
            Assert.Equal("Non-compliant first", available[viewId]);
            // The available views map id to name and include the built-in view next to the
            // company's own.
            Assert.True(available.ContainsKey(builtIn.GridViewID));

            CompanyManagementFacade.SetCompanyGridViewDefault(NLMSupportedGrids.PatientSearch, viewId);
            Assert.Equal(viewId, CompanyManagementFacade.GetCompanyGridViewDefault(NLMSupportedGrids.PatientSearch));
            // Once the company default is set, GetDefaultGridView returns that view too.
            Assert.Equal(viewId, CompanyManagementFacade.GetDefaultGridView("PatientSearch").GridViewID);
            Assert.Equal(1, AuditCount(UserAction.ChangeGridDefault, companyId));

            // a change to the company default keeps owner -1
            GridView stored = CompanyManagementFacade.GetGridView(viewId);
            // Columns come back in the order they were saved.
            Assert.Equal(new[] { "LastName", "Compliant" }, stored.Columns);
            stored.GridViewName = "Compliance";
            // Saving a stored view updates it in place and returns the same id.
            Assert.Equal(viewId, CompanyManagementFacade.SaveGridView(stored));
            stored = CompanyManagementFacade.GetGridView(viewId);
            Assert.Equal("Compliance", stored.GridViewName);
            Assert.Equal(-1, stored.GridViewOwner);
            // An update writes UpdateGridView, separately from the earlier add.
            Assert.Equal(1, AuditCount(UserAction.UpdateGridView, companyId));
            // made a user view, the view is the editing user's
            stored.GridViewType = GridViewType.UserView;
            CompanyManagementFacade.SaveGridView(stored);
            // After the save as a user view, it appears among the signed-in user's views under the
            // same id.
            Assert.Equal("Compliance", UserManagementFacade.GetUserUserGridViews("PatientSearch", GridViewType.UserView)[viewId]);

            Assert.True(CompanyManagementFacade.DeleteGridView(viewId));
            Assert.Null(CompanyManagementFacade.GetGridView(viewId));
            // Deleting the view that was the company default makes the built-in view the default
            // again.
            Assert.Equal(builtIn.GridViewID, CompanyManagementFacade.GetCompanyGridViewDefault(NLMSupportedGrids.PatientSearch));
            // A second delete of the same id returns false and writes no further audit entry.
            Assert.False(CompanyManagementFacade.DeleteGridView(viewId));
            Assert.Equal(1, AuditCount(UserAction.DeleteGridView, companyId));
        }

        [Fact]
        public void SampleDataPreviewsThePatientGrid()
        {
            DatabaseFixture.SignInAsAdmin();
            var rows = CompanyManagementFacade.GetSampleDatapatientSearch();
            // Three fixed sample rows fill the patient grid preview. The third has no upload date,
            // so the null case of that column is shown.
            Assert.Equal(3, rows.Count);
            Assert.Equal("Sample", rows[0].LastName);
            Assert.Equal(new DateTime(1961, 4, 12), rows[0].DateOfBirth);
            Assert.Null(rows[2].LastUploadDate);
        }

        [Fact]
        public void UserDefinedFieldEntitiesDependOnOfficeAndCompanyType()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            // The admin of a new company gets only the Patient entity.
            Assert.Equal(new[] { UserFieldDefinitionEntity.Patient }, CompanyManagementFacade.GetUserDefinedFieldsEntities(companyId));
            int productionOffice;
            Assert.True(OfficeManagementFacade.AddOffice(new OfficeDetail { Name = "Production", OfficeType = OfficeTypes.Production }, out productionOffice).IsValid);
            int unassignedOffice;
            Assert.True(OfficeManagementFacade.AddOffice(new OfficeDetail { Name = "Unassigned", OfficeType = OfficeTypes.Unassigned }, out unassignedOffice).IsValid);

            string production = DatabaseFixture.AddUser("Company#01", EncoreRoleType.SystemAdministrator, companyId, productionOffice);
            SecurityFacade.Authenticate(production, "Company#01");
            // A user of a Production office gets every value of UserFieldDefinitionEntity.
            Assert.Equal(Enum.GetValues(typeof(UserFieldDefinitionEntity)).Cast<UserFieldDefinitionEntity>(),
                CompanyManagementFacade.GetUserDefinedFieldsEntities(companyId));

            // an unassigned office of a DME company counts as the company's type
            string unassigned = DatabaseFixture.AddUser("Company#01", EncoreRoleType.SystemAdministrator, companyId, unassignedOffice);
            SecurityFacade.Authenticate(unassigned, "Company#01");
            Assert.Equal(new[] { UserFieldDefinitionEntity.Patient }, CompanyManagementFacade.GetUserDefinedFieldsEntities(companyId));
            // Changes the company type straight in the database, then signs the same user in again
            // before checking. With a Trial company, the unassigned-office user gets three
            // entities.
            DatabaseFixture.Sql<int>("UPDATE Company SET CompanyType = @type WHERE CompanyId = @companyId", new { type = (int)CompanyTypes.Trial, companyId });
            SecurityFacade.Authenticate(unassigned, "Company#01");
            Assert.Equal(3, CompanyManagementFacade.GetUserDefinedFieldsEntities(companyId).Count);
        }

        [Fact]
        public void UserAndSystemFieldDefinitionsAndValuesAreStored()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            UserFieldDefinition ufd = new UserFieldDefinition { Entity = UserFieldDefinitionEntity.Patient, Name = "Referral source", DefaultValue = "Physician" };

            CompanyManagementFacade.AddUserFieldDefinition(companyId, ufd);
            UserFieldDefinition stored = CompanyManagementFacade.GetUserFieldDefinitions(companyId, UserFieldDefinitionEntity.Patient)["Referral source"];
            // Adding a definition assigns it a non-empty KeyGuid.
            Assert.NotEqual(Guid.Empty, stored.KeyGuid);
            Assert.Equal("Physician", stored.DefaultValue);
            // Definitions belong to one company: company 1 does not list the new one.
            Assert.DoesNotContain(CompanyManagementFacade.GetUserFieldDefinitions(1, UserFieldDefinitionEntity.Patient).Values, d => d.KeyGuid == stored.KeyGuid);

            stored.Name = "Referred by";
            // The update finds the definition by its old name, and afterwards only the new name is
            // listed.
            CompanyManagementFacade.UpdateUserFieldDefinition("Referral source", stored);
            Assert.Equal(new[] { "Referred by" }, CompanyManagementFacade.GetUserFieldDefinitions(companyId, UserFieldDefinitionEntity.Patient).Keys);

            // Values are keyed by the definition's KeyGuid string, not its name. They are stored
            // per person id, here 42.
            CompanyManagementFacade.SetUserDefinedFieldValues("sysadmin", UserFieldDefinitionEntity.Patient, 42,
                new Dictionary<string, object> { { stored.KeyGuid.ToString(), "Dr. Rivera" } });
            Assert.Equal("Dr. Rivera", DatabaseFixture.Sql<string>("SELECT Value FROM UserFieldValue WHERE KeyGuid = @keyGuid AND PersonId = 42",
                new { keyGuid = stored.KeyGuid.ToString() }));

            // Deletion goes by the definition's current name.
            CompanyManagementFacade.DeleteUserFieldDefinition(companyId, "Referred by");
            Assert.Empty(CompanyManagementFacade.GetUserFieldDefinitions(companyId, UserFieldDefinitionEntity.Patient));

            SystemFieldDefinition language = CompanyManagementFacade.GetSystemFieldDefinitions(companyId, UserFieldDefinitionEntity.Patient)
                .Single(f => f.FieldName == "Language");
            Assert.Equal("English", language.DefaultValue);
            language.DefaultValue = "Spanish";
            CompanyManagementFacade.UpdateSystemFieldDefinition(language);
            Assert.Equal("Spanish", CompanyManagementFacade.GetSystemFieldDefinitions(companyId, UserFieldDefinitionEntity.Patient)
                .Single(f => f.FieldName == "Language").DefaultValue);
            // A changed system field default applies only to this company: company 1 still has
            // English.
            Assert.Equal("English", CompanyManagementFacade.GetSystemFieldDefinitions(1, UserFieldDefinitionEntity.Patient)
                .Single(f => f.FieldName == "Language").DefaultValue);
        }

        [Fact]
        public void UsersWithoutTheContextAreRefused()
        {
            // The fixture's support account signs in successfully, yet every call listed below
            // throws SecurityException, reads as well as writes.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            // Each call is kept as a delegate, so Assert.All can run it on its own inside
            // Assert.Throws, and one throw does not stop the others from being checked.
            var calls = new List<Action>
            {
                () => CompanyManagementFacade.GetCompanyName(),
                () => CompanyManagementFacade.SetCompanyName("X", string.Empty),
                () => CompanyManagementFacade.GetCompanyBackupSettings(1),
                () => CompanyManagementFacade.SetCompanyBackupSettings(new BackupSettingsData { CompanyId = 1 }),
                () => CompanyManagementFacade.GetNamedListManagementSupportedGrids(),
                () => CompanyManagementFacade.GetAvailableCompanyGridViews("PatientSearch"),
                () => CompanyManagementFacade.GetCompanyGridViewDefault(NLMSupportedGrids.PatientSearch),
                () => CompanyManagementFacade.SetCompanyGridViewDefault(NLMSupportedGrids.PatientSearch, 1),
                () => CompanyManagementFacade.GetGridView(1),
                () => CompanyManagementFacade.GetDefaultGridView("PatientSearch"),
                () => CompanyManagementFacade.GetGridSettings("PatientSearch"),
                () => CompanyManagementFacade.DeleteGridView(1),
                () => CompanyManagementFacade.SaveGridView(new GridView())
            };

            Assert.All(calls, call => Assert.Throws<SecurityException>(call));
        }
    }
}
