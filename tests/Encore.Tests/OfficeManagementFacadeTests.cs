/*
 * Checks the office-management facade against the shared database. It covers adding offices with
 * validation, storing a DME office's settings and logo, reading offices by state, type, id, name
 * and guid, paged same-type searches, updates, removal and audit entries. Every test except the
 * last signs in as admin of the first company and adds offices from NewOffice, whose names and
 * external ids come from DatabaseFixture.UniqueName. Results are read back through the facade,
 * entity settings through AppConfigFacade.Factory(), and audit rows are counted by office id with
 * raw SQL. The last test expects a SecurityException from every facade call made by a support
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Settings;
using Encore.Exception;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;

namespace Encore.Tests
{
    [Collection("Database")]
    public class OfficeManagementFacadeTests
    {
        /// <summary>
        /// Builds a valid office of the given type. The name comes from DatabaseFixture.UniqueName,
        /// and so does the external id unless one is passed in, which tests do to create a
        /// deliberate duplicate.
        /// </summary>
        private static OfficeDetail NewOffice(OfficeTypes type = OfficeTypes.DME, string externalId = null)
        {
            return new OfficeDetail
            {
                Name = DatabaseFixture.UniqueName("Office "),
                ExternalId = externalId ?? DatabaseFixture.UniqueName("EXT"),
                OfficeType = type,
                Address = "1 Main Street",
                City = "Pittsburgh",
                State = "PA",
                PostalCode = "15222",
                Phone = "412-555-0100"
            };
        }

        /// <summary>
        /// Adds the office, fails the test at once if any rule is broken, and returns the id taken
        /// from the out parameter.
        /// </summary>
        private static int AddOffice(OfficeDetail detail)
        {
            int officeId;
            Assert.True(OfficeManagementFacade.AddOffice(detail, out officeId).IsValid);
            return officeId;
        }

        /// <summary>
        /// Unlike the company-scoped counts in the other test classes, this counts by action and
        /// OfficeId only.
        /// </summary>
        private static int AuditCount(UserAction action, int officeId)
        {
            return DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE UserAction = @action AND OfficeId = @officeId",
                new { action = (int)action, officeId });
        }

        [Fact]
        public void AddOfficeStoresItInTheUsersCompanyAndAuditsIt()
        {
            DatabaseFixture.SignInAsAdmin();
            OfficeDetail detail = NewOffice();

            int officeId = AddOffice(detail);

            OfficeDetail stored = OfficeManagementFacade.GetOfficeDetail(officeId);
            // The office is placed in company 1, the admin's company, although the detail never
            // sets a company.
            Assert.Equal(1, stored.CompanyId);
            Assert.Equal(detail.Name, stored.Name);
            Assert.Equal(detail.ExternalId, stored.ExternalId);
            Assert.Equal("15222", stored.PostalCode);
            // A newly added office is expected to be active without IsActive being set.
            Assert.True(stored.IsActive);
            Assert.Equal(1, AuditCount(UserAction.OfficeCreated, officeId));
        }

        [Fact]
        public void AddOfficeReturnsBrokenRulesAndStoresNothing()
        {
            DatabaseFixture.SignInAsAdmin();
            OfficeDetail existing = NewOffice();
            AddOffice(existing);
            // Counts active and inactive offices before the refused adds, so that at the end
            // exactly one added office can be shown.
            int before = OfficeManagementFacade.GetOfficeBriefs(OfficeFacade.OfficeStateFilter.ActiveAndInactiveOffices).Count;
            int officeId;

            OfficeDetail unnamed = NewOffice();
            unnamed.Name = " ";
            // The external id is unique, so only the blank-name rule is broken.
            Assert.Equal(new[] { "errOfficeNameRequired" }, OfficeManagementFacade.AddOffice(unnamed, out officeId).Select(r => r.Key));
            // A refused add leaves the out id at 0.
            Assert.Equal(0, officeId);

            OfficeDetail twin = NewOffice(OfficeTypes.DME, existing.ExternalId);
            twin.Name = existing.Name;
            // Both a duplicate name and a duplicate external id are reported, name first.
            Assert.Equal(new[] { "errOfficeNameExists", "errOfficeExternalIDExists" },
                OfficeManagementFacade.AddOffice(twin, out officeId).Select(r => r.Key));

            // an external ID need only be unique among offices of the same type
            Assert.False(OfficeManagementFacade.IsOfficeExternalIDUnique(existing.ExternalId, OfficeTypes.DME));
            Assert.True(OfficeManagementFacade.IsOfficeExternalIDUnique(existing.ExternalId, OfficeTypes.SleepCenter));
            // Adding a sleep center that reuses the DME office's external id is accepted.
            Assert.True(OfficeManagementFacade.AddOffice(NewOffice(OfficeTypes.SleepCenter, existing.ExternalId), out officeId).IsValid);

            // Only the sleep-center office was added, so the two refused adds stored nothing.
            Assert.Equal(before + 1, OfficeManagementFacade.GetOfficeBriefs(OfficeFacade.OfficeStateFilter.ActiveAndInactiveOffices).Count);
        }

        [Fact]
        public void AddDMEOfficeStoresItsSettingsAndLogo()
        {
            DatabaseFixture.SignInAsAdmin();
            EntitySettings settings = new EntitySettings();
            // Value 7 is set with entity id 0 because the office has no id yet. The read-back
            // below finds it under the new office's id.
            settings.AddOrUpdateEntitySetting(7, 0, EntitySettingDefinitions.BaseDaysCompliance, EntityHierarchyLevel.Office);
            // Arbitrary bytes; the test only checks that they come back unchanged.
            byte[] logo = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            int officeId;

            ValidationResults results = OfficeManagementFacade.AddDMEOffice(NewOffice(), settings, logo, out officeId);

            Assert.True(results.IsValid);
            // GetOfficeLogo returns an object, so it is cast to byte[] before comparing the
            // contents.
            Assert.Equal(logo, (byte[])OfficeManagementFacade.GetOfficeLogo(officeId));
            EntitySetting stored = AppConfigFacade.Factory().GetEntitySettings(new[] { EntitySettingDefinitions.BaseDaysCompliance },
                EntityHierarchyLevel.Office, officeId).Single();
            // The setting is stored at office level, not inherited from a higher level.
            Assert.Equal(EntityHierarchyLevel.Office, stored.Level);
            Assert.Equal(7, stored.GetValue<int>());
            Assert.Equal(1, AuditCount(UserAction.OfficeCreated, officeId));

            EntitySettings invalid = new EntitySettings();
            // Non-numeric text for an integer setting.
            invalid.AddOrUpdateEntitySetting("many", 0, EntitySettingDefinitions.BaseDaysCompliance, EntityHierarchyLevel.Office);
            // 99999999999 is larger than Int32.MaxValue (2,147,483,647), so it cannot be read as
            // an int.
            invalid.AddOrUpdateEntitySetting("99999999999", 0, EntitySettingDefinitions.MinHoursPerDay, EntityHierarchyLevel.Office);
            // A new setting with no value set.
            invalid.Add(new EntitySetting { Definition = EntitySettingDefinitions.UseNHSNumber, Level = EntityHierarchyLevel.Office, IsNew = true });
            OfficeDetail rejected = NewOffice();
            // Each broken setting is reported under its definition's name, in the order the
            // settings were added, even though the office detail itself is valid.
            Assert.Equal(new[] { "BaseDaysCompliance", "MinHoursPerDay", "UseNHSNumber" },
                OfficeManagementFacade.AddDMEOffice(rejected, invalid, logo, out officeId).Select(r => r.Key));
            // The name lookup returns 0, which shows that the refused office was not stored.
            Assert.Equal(0, OfficeManagementFacade.GetOfficeIdByName(rejected.Name));
        }

        [Fact]
        public void OfficesAreReadByStateTypeAndId()
        {
            DatabaseFixture.SignInAsAdmin();
            OfficeDetail detail = NewOffice(OfficeTypes.SleepCenter);
            // Leaving the street address null checks that the older Office shape maps a null
            // Street1 while other address fields still come through.
            detail.Address = null;
            int officeId = AddOffice(detail);

            Assert.Contains(OfficeManagementFacade.GetOfficeBriefs(OfficeFacade.OfficeStateFilter.Active), b => b.OfficeId == officeId);
            // The by-state variant lists the new active office as well.
            Assert.Contains(OfficeManagementFacade.GetOfficeBriefsByOfficeSate(OfficeFacade.OfficeStateFilter.Active), b => b.OfficeId == officeId);
            List<OfficeBrief> sleepCenters = OfficeManagementFacade.GetOfficeBriefs(OfficeTypes.SleepCenter, OfficeFacade.OfficeStateFilter.Active);
            Assert.Contains(sleepCenters, b => b.OfficeId == officeId);
            // Filtering by type gives only sleep centers, and the new one is among them.
            Assert.All(sleepCenters, b => Assert.Equal(OfficeTypes.SleepCenter, b.OfficeType));
            Assert.Equal(OfficeTypes.SleepCenter, OfficeManagementFacade.GetOfficeTypeByID(officeId));

#pragma warning disable 618
            Office office = OfficeManagementFacade.GetOfficeInfo(officeId);
#pragma warning restore 618
            Assert.Equal(detail.Name, office.FacilityName);
            Assert.Equal(OfficeTypes.SleepCenter, office.Type);
            // The null street stays null, while the city from the detail still maps into
            // OfficeAddress.
            Assert.Null(office.OfficeAddress.Street1);
            Assert.Equal("Pittsburgh", office.OfficeAddress.City);
        }

        [Fact]
        public void SearchOfSameTypeIsPagedAndCounted()
        {
            DatabaseFixture.SignInAsAdmin();
            OfficeDetail from = NewOffice(OfficeTypes.Production);
            int fromId = AddOffice(from);
            // One starting office and three other offices, all of type Production.
            List<int> others = Enumerable.Range(0, 3).Select(i => AddOffice(NewOffice(OfficeTypes.Production))).ToList();
            // The results are sorted by Name, descending.
            GridView byNameDescending = new GridView { SortColumn = "Name", SortDescending = true };
            int total;

            // Page 1 and page 2 with a page size of 2, both with the same sort and the same third
            // argument true.
            List<OfficeSearchResult> first = OfficeManagementFacade.GetOfficeSearchResultsOfSameType(fromId, 1, true, OfficeTypes.Production, 1, 2, byNameDescending, out total);
            List<OfficeSearchResult> second = OfficeManagementFacade.GetOfficeSearchResultsOfSameType(fromId, 1, true, OfficeTypes.Production, 2, 2, byNameDescending, out total);

            // The total counts the three other offices, whatever the page size, so the 3 rows
            // split as 2 on page 1 and 1 on page 2.
            Assert.Equal(3, total);
            Assert.Equal(2, first.Count);
            Assert.Single(second);
            List<string> names = first.Concat(second).Select(r => r.Name).ToList();
            // Names across both pages must already be in descending ordinal order, which shows
            // that the sort spans pages.
            Assert.Equal(names.OrderByDescending(n => n, StringComparer.Ordinal), names);
            // The ids found are exactly the three others, so the office passed as fromId is left
            // out.
            Assert.Equal(others.OrderBy(i => i), first.Concat(second).Select(r => r.OfficeId).OrderBy(i => i));

            // With the third argument false, the same search is expected to count 0.
            OfficeManagementFacade.GetOfficeSearchResultsOfSameType(fromId, 1, false, OfficeTypes.Production, 1, 10, null, out total);
            Assert.Equal(0, total);
        }

        [Fact]
        public void OfficesAreChangedAndRemovedWithAudit()
        {
            DatabaseFixture.SignInAsAdmin();
            int officeId = AddOffice(NewOffice());
            OfficeDetail detail = OfficeManagementFacade.GetOfficeDetail(officeId);
            detail.City = "Murrysville";
            // A valid update is saved and read back.
            Assert.True(OfficeManagementFacade.UpdateOffice(detail).IsValid);
            Assert.Equal("Murrysville", OfficeManagementFacade.GetOfficeDetail(officeId).City);

            // Renaming to "Main Office", a name another office already holds, is refused with
            // errOfficeNameExists, and the stored name stays unchanged.
            detail.Name = "Main Office";
            Assert.Equal(new[] { "errOfficeNameExists" }, OfficeManagementFacade.UpdateOffice(detail).Select(r => r.Key));
            Assert.NotEqual("Main Office", OfficeManagementFacade.GetOfficeDetail(officeId).Name);

            // Reloads the detail so the refused name is not sent again with the DME update.
            detail = OfficeManagementFacade.GetOfficeDetail(officeId);
            detail.Phone = "724-555-0199";
            EntitySettings settings = new EntitySettings();
            // Here the setting carries the office id, unlike the add case, where it is 0.
            settings.AddOrUpdateEntitySetting(true, officeId, EntitySettingDefinitions.PCMDeviceSNRequired, EntityHierarchyLevel.Office);
            byte[] logo = { 9, 8, 7 };
            // UpdateDMEOffice saves the detail, the settings and the logo in one call.
            Assert.True(OfficeManagementFacade.UpdateDMEOffice(detail, settings, logo).IsValid);
            Assert.Equal("724-555-0199", OfficeManagementFacade.GetOfficeDetail(officeId).Phone);
            Assert.Equal(logo, (byte[])OfficeManagementFacade.GetOfficeLogo(officeId));
            Assert.True(AppConfigFacade.Factory().GetEntitySettings(new[] { EntitySettingDefinitions.PCMDeviceSNRequired },
                EntityHierarchyLevel.Office, officeId).Single().GetValue<bool>());
            // Two ChangedOfficeInformation entries: the city update and the DME update. The
            // refused rename adds none.
            Assert.Equal(2, AuditCount(UserAction.ChangedOfficeInformation, officeId));

            // Removing an office deactivates it: it leaves the active list but still appears among
            // the inactive offices.
            OfficeManagementFacade.RemoveOffice(officeId);
            Assert.DoesNotContain(OfficeManagementFacade.GetOfficeBriefs(OfficeFacade.OfficeStateFilter.Active), b => b.OfficeId == officeId);
            Assert.Contains(OfficeManagementFacade.GetOfficeBriefs(OfficeFacade.OfficeStateFilter.Inactive), b => b.OfficeId == officeId);
            Assert.Equal(1, AuditCount(UserAction.OfficeDeleted, officeId));
        }

        [Fact]
        public void OfficeLogoRoundTrips()
        {
            DatabaseFixture.SignInAsAdmin();
            int officeId = AddOffice(NewOffice());
            // A new office has no logo, so the read gives null.
            Assert.Null(OfficeManagementFacade.GetOfficeLogo(officeId));
            // 300 values from 0 to 299 are cast to byte and wrap at 256, so they run 0 to 255 and
            // then 0 to 43. This covers every byte value.
            byte[] logo = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

            OfficeManagementFacade.SetOfficeLogo(officeId, logo);

            Assert.Equal(logo, (byte[])OfficeManagementFacade.GetOfficeLogo(officeId));
            // Setting a logo is audited as a change of office information.
            Assert.Equal(1, AuditCount(UserAction.ChangedOfficeInformation, officeId));
        }

        [Fact]
        public void LookUpsFindOfficesAndCompanies()
        {
            DatabaseFixture.SignInAsAdmin();
            OfficeDetail detail = NewOffice();
            int officeId = AddOffice(detail);

            // The name is looked up in upper case and still found, so the match ignores case.
            Assert.Equal(officeId, OfficeManagementFacade.GetOfficeIdByName(detail.Name.ToUpperInvariant()));
            // The office gets a non-empty guid, and the guid leads back to the same id.
            Guid officeGuid = OfficeManagementFacade.GetOfficeGuidByID(officeId);
            Assert.NotEqual(Guid.Empty, officeGuid);
            Assert.Equal(officeId, OfficeManagementFacade.GetOfficeIDByGuid(officeGuid));
            // User 1 belongs to office 1, and the audit-logging variant gives the same answer.
            Assert.Equal(1, OfficeManagementFacade.GetOfficeIdByUserId(1));
            Assert.Equal(1, OfficeManagementFacade.GetOfficeIdByUserIdForAuditLogging(1));
            // The first company's guid and name come from the seeded data.
            Assert.Equal(new Guid("6f1c3e2a-5b7d-4c8e-9a10-2b3c4d5e6f70"), OfficeManagementFacade.GetCompanyGuidByID(1));
            Assert.Equal("Encore Sleep Care", OfficeManagementFacade.GetCompanyNameById(1));
        }

        [Fact]
        public void UsersWithoutTheContextAreRefused()
        {
            // SecurityFacade.Authenticate returns the security AuthenticationResult, named in full
            // here because that namespace is not imported in this file.
            Assert.Equal(DataContainers.Security.AuthenticationResult.Successful,
                SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            // Targets for the out parameters of the lambdas below; their values are never read.
            int id;
            int total;
            var calls = new List<Action>
            {
                () => OfficeManagementFacade.GetOfficeBriefs(OfficeFacade.OfficeStateFilter.Active),
                () => OfficeManagementFacade.GetOfficeBriefs(OfficeTypes.DME, OfficeFacade.OfficeStateFilter.Active),
                () => OfficeManagementFacade.GetOfficeBriefsByOfficeSate(OfficeFacade.OfficeStateFilter.Active),
                () => OfficeManagementFacade.IsOfficeExternalIDUnique("X", OfficeTypes.DME),
                () => OfficeManagementFacade.GetOfficeDetail(1),
                () => OfficeManagementFacade.GetOfficeIdByUserId(1),
#pragma warning disable 618
                () => OfficeManagementFacade.GetOfficeInfo(1),
#pragma warning restore 618
                () => OfficeManagementFacade.AddOffice(NewOffice(), out id),
                () => OfficeManagementFacade.AddDMEOffice(NewOffice(), null, null, out id),
                () => OfficeManagementFacade.UpdateOffice(new OfficeDetail { OfficeId = 1, Name = "Main Office" }),
                () => OfficeManagementFacade.UpdateDMEOffice(new OfficeDetail { OfficeId = 1, Name = "Main Office" }, null, null),
                () => OfficeManagementFacade.RemoveOffice(1),
                () => OfficeManagementFacade.GetOfficeLogo(1),
                () => OfficeManagementFacade.SetOfficeLogo(1, new byte[1]),
                () => OfficeManagementFacade.GetCompanyNameById(1),
                () => OfficeManagementFacade.GetOfficeIdByName("Main Office"),
                () => OfficeManagementFacade.GetOfficeGuidByID(1),
                () => OfficeManagementFacade.GetOfficeIDByGuid(Guid.Empty),
                () => OfficeManagementFacade.GetOfficeSearchResultsOfSameType(1, 1, true, OfficeTypes.DME, 1, 10, null, out total),
                () => OfficeManagementFacade.GetOfficeTypeByID(1)
            };

            // Each call must throw SecurityException; Assert.All reports every call that does not.
            Assert.All(calls, call => Assert.Throws<SecurityException>(call));
        }
    }
}
