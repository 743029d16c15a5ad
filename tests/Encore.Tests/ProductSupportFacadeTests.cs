/*
 * Tests the product-support facade against the shared database. Most tests first build a fresh
 * company through raw SQL, leaving the support account signed in. They then drive facade calls and
 * check the results either through the facade or by querying tables directly. NewCompany must run
 * before the facade calls, because those calls depend on the support sign-in it performs. The
 * tests cover company search and activation, updates that carry feature sets, trial and
 * supply-replacement data, refused updates that must write nothing, user lookup and rename, modem
 * search, and refusal for a non-support administrator.
 */
using System;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.RDAS;
using Encore.DataContainers.Security;
using Encore.DataContainers.SR;
using Encore.Exception;
using Xunit;
using D = Encore.Tests.DatabaseFixture;
using PS = Encore.BL.Facades.ProductSupportFacade;

namespace Encore.Tests
{
    /// <summary>
    /// Sharing the "Database" collection makes xUnit run these tests one at a time with the other
    /// database test classes, which matters because they switch the signed-in principal.
    /// </summary>
    [Collection("Database")]
    public class ProductSupportFacadeTests
    {
        /// <summary>
        /// Returns the new company, office and list-item ids in that order. The office reuses the
        /// company's GUID and takes the unique company name as its postal code, so a search by
        /// postal code with the company name finds this company.
        /// </summary>
        private static (int Id, int Office, int Mask) NewCompany()
        {
            var p = new { g = Guid.NewGuid().ToString(), name = D.UniqueName("Co ") };
            int id = D.Sql<int>("INSERT INTO Company (CompanyGuid, Name, CompanyType, Country) VALUES (@g, @name, 7, 124) RETURNING CompanyId", p);
            SignIn();
            return (id, D.Sql<int>("INSERT INTO Office (CompanyId, OfficeGuid, Name, OfficeType, PostalCode) VALUES (@id, @g, 'A', 1, @name) RETURNING OfficeId", new { id, p.g, p.name }),
                D.Sql<int>("INSERT INTO ListItem (CompanyId, ListType, Name) VALUES (@id, 7, 'M') RETURNING ListItemId", new { id }));
        }

        /// <summary>
        /// Asserting success makes a failed sign-in stop the test here, instead of surfacing later
        /// as a SecurityException from a facade call.
        /// </summary>
        private static void SignIn()
        {
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(D.SupportName, D.SupportPassword));
        }

        /// <summary>
        /// Sends one company-level BiLevelRxTrialSupported setting carrying `on`, SR enabled with
        /// outreach account 1, and one enabled equipment entry whose id is `mask`. Passing 0 as
        /// `mask` makes UpdateCompany throw ArgumentException.
        /// </summary>
        private static void Update(Company co, int mask, bool on = true)
        {
            var trial = new EntitySettings();
            // The collection starts empty, so trial[0] is the setting added here.
            trial.AddOrUpdateEntitySetting(on, co.Id, EntitySettingDefinitions.BiLevelRxTrialSupported, EntityHierarchyLevel.Company);
            PS.UpdateCompany(co, "x", trial[0], new SRCompany { CompanyID = co.Id, SystemSREnabled = true, OutreachAccountId = 1 },
                new[] { new SREquipment { EquipmentID = mask, IsEnabled = true } }, on);
        }

        /// <summary>
        /// The inner ORDER BY fixes the order that group_concat joins, so the result compares as
        /// one string, for example "LPPR,ModemConfiguration,Resupply,SleepMapper".
        /// </summary>
        private static string Features(int id)
        {
            return D.Sql<string>("SELECT group_concat(Feature) FROM (SELECT Feature FROM CompanyFeature WHERE CompanyId = @id ORDER BY Feature)", new { id });
        }

        [Fact]
        public void Companies()
        {
            var c = NewCompany();
            string user = D.AddUser("Pass#2026", EncoreRoleType.SystemAdministrator, c.Id, c.Office);
            Company co = PS.GetCompany(c.Id);
            // Unique ship-to and sold-to ids let each search below match this company alone.
            co.ShipToCompanyID = D.UniqueName("SH");
            co.SoldToCompanyID = D.UniqueName("SO");
            PS.UpdateCompany(co, "x");

            // Single() fails if any of the five searches finds no company or more than one.
            foreach (var found in new[]
            {
                PS.SearchCompaniesByCompanyName(co.Name), PS.SearchCompaniesByShipToCompanyID(co.ShipToCompanyID),
                PS.SearchCompaniesBySoldToCompanyID(co.SoldToCompanyID), PS.SearchCompaniesByUserName(user), PS.SearchCompaniesByOfficePostalCode(co.Name)
            })
            {
                Assert.Equal(co.SoldToCompanyID, found.Single().SoldToCompanyID);
            }
            // Reading IsActive back after each call checks that deactivation and activation each
            // persist.
            PS.DeactivateCompany(c.Id, "x");
            Assert.False(PS.GetCompany(c.Id).IsActive);
            PS.ActivateCompany(c.Id, "x");
            Assert.True(PS.GetCompany(c.Id).IsActive);
            Assert.Contains(PS.GetInstanceCountries(), x => x.Name == "Canada");
        }

        [Fact]
        public void UpdateCompanyAndReadBack()
        {
            var c = NewCompany();
            Company co = PS.GetCompany(c.Id);
            co.Type = CompanyTypes.Production;
            co.FeatureSetID = 1;
            // With feature set 1 and the trial flag off, the company and its office both become
            // Production, two features are stored, and exactly one audit row is written.
            Update(co, c.Mask, false);

            Assert.Equal(CompanyTypes.Production, PS.GetCompany(c.Id).Type);
            Assert.Equal(OfficeTypes.Production, PS.GetOfficeByID(c.Office).Type);
            Assert.Equal("ModemConfiguration,Resupply", Features(c.Id));
            Assert.Equal(1, D.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE CompanyId = @Id", new { c.Id }));

            // Feature set 2 with the flag on replaces the features with four, and the trial
            // status, outreach account and enabled mask then read back as sent.
            co.FeatureSetID = 2;
            Update(co, c.Mask);
            Assert.Equal("LPPR,ModemConfiguration,Resupply,SleepMapper", Features(c.Id));
            Assert.Equal("3", D.Sql<string>("SELECT Value FROM EntitySetting WHERE Level = 1 AND EntityId = @Id AND SettingId = 4", new { c.Id }));
            Assert.True(PS.GetCompanyBiLevelTrialStatus(c.Id).GetValue<bool>());
            Assert.Equal(1, PS.GetCompanySupplyReplacementInfo(c.Id).OutreachAccountId);
            Assert.Equal(1, PS.GetOutreachAccounts().Single().AccountId);
            Assert.True(PS.GetAvailableMasks(c.Id).Single().IsEnabled);
        }

        [Fact]
        public void RefusedOrFailedUpdateWritesNothing()
        {
            var c = NewCompany();
            Company co = PS.GetCompany(c.Id);
            // The name change lets the search at the end show that the refused update wrote
            // nothing.
            co.Name += "x";
            co.Type = CompanyTypes.SiteSpecific;
            // A SiteSpecific type is refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => PS.UpdateCompany(co, "x"));

            co.Type = CompanyTypes.Simulation;
            // Mask 0 makes the update throw partway through. The checks that follow expect no SR
            // info, no trial status and no renamed company.
            Assert.Throws<System.ArgumentException>(() => Update(co, 0));
            Assert.Null(PS.GetCompanySupplyReplacementInfo(c.Id));
            Assert.Null(PS.GetCompanyBiLevelTrialStatus(c.Id));
            Assert.Empty(PS.SearchCompaniesByCompanyName(co.Name));
        }

        [Fact]
        public void Users()
        {
            var c = NewCompany();
            string admin = D.AddUser("Admin#2026", EncoreRoleType.SystemAdministrator, c.Id, c.Office);
            string user = D.AddUser("Clin#2026", EncoreRoleType.Clinician, c.Id, c.Office);

            // A last-name search with the generated user name is expected to match exactly one
            // person.
            Assert.Single(PS.SearchUsers(UserSearchOptions.LastName, user));
            Assert.Contains(PS.SearchUsers(UserSearchOptions.FirstName, "Tes"), p => p.Username == user);
            Assert.Equal(admin, PS.GetCompanyAdminUsersByCompany(c.Id).Single().Username);
            Assert.Equal(admin, PS.GetOfficeAdminUsersByUserName(user).Single().Username);
            Assert.Single(PS.GetAdminsForUser(user, c.Id));
            Assert.Equal(c.Office, PS.GetOfficesForUser(user).Single().Id);

            // ResetPassword returns the new password, which must sign that user in. SignIn then
            // restores the support account that the later calls need.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(user, PS.ResetPassword(user)));
            SignIn();
            UserPersonProfile old = PS.SearchUsers(UserSearchOptions.UserName, user).Single();
            // Builds a profile that changes only the user name and keeps WhoAmI and the roles. A
            // space, 51 characters (50 letters and a newline) and an existing name are each
            // refused with their own status.
            Func<string, PS.UserUpdateStatus> rename = name => PS.UpdateUserProfile(old, new UserPersonProfile { Username = name, WhoAmI = old.WhoAmI, Roles = old.Roles });
            Assert.Equal(PS.UserUpdateStatus.InvalidCharacters, rename("bad name"));
            Assert.Equal(PS.UserUpdateStatus.NameOutOfRange, rename(new string('a', 50) + "\n"));
            Assert.Equal(PS.UserUpdateStatus.NameTaken, rename(admin));
            Assert.Equal(PS.UserUpdateStatus.Updated, rename(user + "b"));
            Assert.Equal(c.Id, PS.GetCompanyIdByUsername(user + "b"));
        }

        [Fact]
        public void Modems()
        {
            var c = NewCompany();
            string serial = D.UniqueName("M");
            // The modem is inserted directly, so the two searches are the only facade calls
            // involved.
            D.Sql<int>("INSERT INTO Modem (SerialNumber, CompanyId) VALUES (@serial, @Id)", new { serial, c.Id });
            Assert.Equal(c.Id, PS.GetModems(ModemSearchFilterType.SerialNumber, serial).Single().CompanyId);
            Assert.Equal(serial, PS.GetModems(ModemSearchFilterType.CompanyName, PS.GetCompany(c.Id).Name).Single().SerialNumber);
        }

        [Fact]
        public void RefusedAccess()
        {
            // The administrator is not the support account, so every call below is expected to
            // throw SecurityException. That holds even for an empty Company, whose contents would
            // otherwise be invalid.
            D.SignInAsAdmin();
            Assert.Throws<SecurityException>(() => PS.SearchCompaniesByUserName("s"));
            Assert.Throws<SecurityException>(() => PS.UpdateCompany(new Company(), "x"));
            Assert.Throws<SecurityException>(() => PS.GetModems(ModemSearchFilterType.SerialNumber, "M"));
        }
    }
}
