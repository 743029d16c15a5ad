/*
 * Checks the list-management facade against a real database: adding, reading, updating,
 * deactivating and deleting pick-list items, insurance providers, physicians and sleep labs. Each
 * test first signs in through DatabaseFixture, and the facade works on the signed-in company. Most
 * tests use a fresh company so its lists start empty, while one test uses the seeded first
 * company. Writes are checked by reading them back through the same facade and by counting
 * AuditLog rows with raw SQL. Refused input is checked by the ordered keys of the returned
 * results, and a support user must be refused on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Insurance;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.Exception;
using Xunit;

namespace Encore.Tests
{
    /// <summary>
    /// Membership in the "Database" collection makes xUnit run these tests one at a time with the
    /// other classes sharing that collection, since they share one database and one signed-in
    /// identity.
    /// </summary>
    [Collection("Database")]
    public class ListManagementFacadeTests
    {
        /// <summary>
        /// Counts audit entries of one action for one company whose Details column holds the record
        /// id as text. For example, record 42 matches only Details '42', so entries for other
        /// records with the same action are not counted.
        /// </summary>
        private static int AuditCount(UserAction action, int companyId, int recordId)
        {
            return DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE UserAction = @action AND CompanyId = @companyId AND Details = @details",
                new { action = (int)action, companyId, details = recordId.ToString() });
        }

        [Fact]
        public void SaveListAddsNewItemsAndUpdatesStoredOnes()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            // Each tuple pairs a list type (Item1) with the audit action expected when an item is
            // added (Item2) and when it is updated (Item3).
            var lists = new[]
            {
                Tuple.Create(ListTypes.AccessoryList, UserAction.AccessoryAdded, UserAction.AccessoryUpdated),
                Tuple.Create(ListTypes.ContactReasonList, UserAction.ContactReasonAdded, UserAction.ContactReasonUpdated),
                Tuple.Create(ListTypes.ContactTypeList, UserAction.ContactTypeAdded, UserAction.ContactTypeUpdated),
                Tuple.Create(ListTypes.HumidifierList, UserAction.HumidifierAdded, UserAction.HumidifierUpdated),
                Tuple.Create(ListTypes.MaskList, UserAction.MaskAdded, UserAction.MaskUpdated)
            };
            foreach (var list in lists)
            {
                // A newly constructed item is added. Because the company is new, the list then
                // holds exactly this one item, and the Single calls below rely on that.
                ListManagementFacade.SaveList(new List<EncoreListItem> { new EncoreListItem { Name = "Item of " + list.Item1, IsActive = true } }, list.Item1);
                // The stored item comes back with its DataID, which the audit count and the later
                // update both use.
                EncoreListItem added = ListManagementFacade.GetActiveListItems(list.Item1).Single();
                Assert.Equal("Item of " + list.Item1, added.Name);
                Assert.Equal(1, AuditCount(list.Item2, companyId, added.DataID));

                // Saving the item that was read back, still carrying its DataID, is expected to
                // update that row rather than add a second one.
                added.Name = "Renamed";
                added.Model = "Edited";
                added.IsActive = false;
                ListManagementFacade.SaveList(new List<EncoreListItem> { added }, list.Item1);
                // An inactive item drops out of the active list but stays in the full list read on
                // the next line.
                Assert.Empty(ListManagementFacade.GetActiveListItems(list.Item1));
                // Name and Model are joined with a space so one assertion checks both edited
                // fields: "Renamed" + " " + "Edited".
                Assert.Equal("Renamed Edited", ListManagementFacade.GetListItems(list.Item1).Select(i => i.Name + " " + i.Model).Single());
                Assert.Equal(1, AuditCount(list.Item3, companyId, added.DataID));
            }

            // The device list accepts edits to existing items (see the seeded-items test), but
            // adding a new device must throw EncoreNetException.
            Assert.Throws<EncoreNetException>(() => ListManagementFacade.SaveList(
                new List<EncoreListItem> { new EncoreListItem { Name = "New device", IsActive = true } }, ListTypes.DeviceList));
        }

        [Fact]
        public void TheFirstCompanyStartsWithTheSeededItems()
        {
            // Signs in to the first company, whose lists already hold seeded items, so the
            // expected names exist without any setup.
            DatabaseFixture.SignInAsAdmin();
            Assert.Contains(ListManagementFacade.GetActiveListItems(ListTypes.ContactTypeList), i => i.Name == "Phone");
            Assert.Contains(ListManagementFacade.GetActiveListItems(ListTypes.CommunicationReason), i => i.Name == "Resupply");
            EncoreListItem device = ListManagementFacade.GetListItems(ListTypes.DeviceList).Single(i => i.Name == "REMstar Auto");
            Assert.Equal("REMstarAuto", device.Model);

            // Only the external id of the seeded device changes; it is saved back through the
            // device list.
            device.ExternalID = "DEV-AUTO";
            ListManagementFacade.SaveList(new List<EncoreListItem> { device }, ListTypes.DeviceList);

            Assert.Equal("DEV-AUTO", ListManagementFacade.GetActiveListItems(ListTypes.DeviceList).Single(i => i.DataID == device.DataID).ExternalID);
            // Company id 1 is passed directly, because the office tests show that the admin from
            // SignInAsAdmin works in company 1.
            Assert.Equal(1, AuditCount(UserAction.DeviceUpdated, 1, device.DataID));
        }

        [Fact]
        public void InsuranceProvidersAreAddedReadAndUpdated()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            InsurancePlan plan = new InsurancePlan { Name = "Keystone Health", City = "Harrisburg", ExternalId = "INS-1" };

            // On success, AddInsuranceProvider writes the new id back into the plan, and the audit
            // count and later reads use that id.
            Assert.True(ListManagementFacade.AddInsuranceProvider(plan).IsValid);
            Assert.True(plan.ProviderId > 0);
            Assert.Equal(1, AuditCount(UserAction.InsuranceProviderAdded, companyId, plan.ProviderId));
            InsurancePlan stored = ListManagementFacade.GetInsuranceProvider(plan.ProviderId);
            Assert.Equal("Harrisburg", stored.City);

            stored.Phone = "717-555-0100";
            // The stored plan is edited and sent back whole, so the fields not edited must be
            // kept.
            Assert.True(ListManagementFacade.UpdateInsuranceProvider(stored).IsValid);
            Assert.Equal("717-555-0100", ListManagementFacade.GetInsuranceProvider(plan.ProviderId).Phone);
            Assert.Equal(1, AuditCount(UserAction.InsuranceProviderUpdated, companyId, plan.ProviderId));
            // The provider also shows up, by name, in the InsuranceProvider list type.
            Assert.Equal(new[] { "Keystone Health" }, ListManagementFacade.GetActiveListItems(ListTypes.InsuranceProvider).Select(i => i.Name));

            // A blank name and a reuse of INS-1 each break one rule.
            InsurancePlan invalid = new InsurancePlan { Name = " ", ExternalId = "INS-1" };
            Assert.Equal(new[] { "errInsuranceProviderNameRequired", "errExternalIDExists" },
                ListManagementFacade.AddInsuranceProvider(invalid).Select(r => r.Key));
            // A refused plan gets ProviderId -1.
            Assert.Equal(-1, invalid.ProviderId);
            // The full provider list still holds one entry, so the refused add stored nothing.
            Assert.Single(ListManagementFacade.GetListItems(ListTypes.InsuranceProviderList));

            // deactivating through the list keeps the provider in the full list only
            EncoreListItem item = ListManagementFacade.GetListItems(ListTypes.InsuranceProviderList).Single();
            item.IsActive = false;
            // Deactivating through SaveList on the provider list hides the provider from the
            // active list.
            ListManagementFacade.SaveList(new List<EncoreListItem> { item }, ListTypes.InsuranceProviderList);
            Assert.Empty(ListManagementFacade.GetActiveListItems(ListTypes.InsuranceProviderList));
            // Two update audits are expected: one from UpdateInsuranceProvider and one from this
            // deactivating SaveList.
            Assert.Equal(2, AuditCount(UserAction.InsuranceProviderUpdated, companyId, plan.ProviderId));
        }

        [Fact]
        public void PhysiciansAreAddedReadAndUpdated()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            // The physician's name lives on its associated Person, and the address is a separate
            // container.
            Physician physician = new Physician { AssociatedPerson = new Person { FirstName = "Ana", LastName = "Rivera" }, Title = "MD", ExternalId = "PHY-1", Address = new AddressDC { City = "Erie" } };

            Assert.True(ListManagementFacade.AddPhysician(physician).IsValid);
            // The new id is written back into the associated person, not into the physician
            // object, and it serves as the physician's id for reads and audits.
            int id = physician.AssociatedPerson.Id;
            Assert.True(id > 0);
            Assert.Equal(1, AuditCount(UserAction.PhysicianAdded, companyId, id));
            Physician stored = ListManagementFacade.GetPhysician(id);
            Assert.Equal("Rivera", stored.AssociatedPerson.LastName);
            Assert.Equal("MD", stored.Title);

            stored.GroupPractice = "Allegheny Sleep";
            // Contact methods are keyed by type, so the phone is set and read back through
            // ContactMethodType.Phone.
            stored.ContactMethods.SetValue(ContactMethodType.Phone, "555-0101");
            stored.AssociatedPerson.LastName = "Rivera-Diaz";
            Assert.True(ListManagementFacade.UpdatePhysician(stored).IsValid);
            stored = ListManagementFacade.GetPhysician(id);
            // The three fields are joined so that one assertion shows the edited practice and
            // phone were saved and the untouched city was kept.
            Assert.Equal("Allegheny Sleep Erie 555-0101", stored.GroupPractice + " " + stored.Address.City + " " + stored.ContactMethods[ContactMethodType.Phone]);
            // The clinician list shows the renamed physician as "LastName, FirstName".
            Assert.Equal(new[] { "Rivera-Diaz, Ana" }, ListManagementFacade.GetActiveListItems(ListTypes.Clinician).Select(i => i.Name));
            Assert.Equal(1, AuditCount(UserAction.PhysicianUpdated, companyId, id));

            // A missing last name and a reused external id give two keys, in this order.
            Physician invalid = new Physician { AssociatedPerson = new Person { FirstName = "Ben" }, ExternalId = "PHY-1" };
            Assert.Equal(new[] { "errPhysicianLastNameRequired", "errExternalIDExists" },
                ListManagementFacade.AddPhysician(invalid).Select(r => r.Key));
            // The physician list holds only the first physician, so the refused add stored
            // nothing.
            Assert.Single(ListManagementFacade.GetListItems(ListTypes.PhysicianList));
        }

        [Fact]
        public void SleepLabsAreAddedUpdatedAndDeleted()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            Office lab = new Office { FacilityName = "Riverside Sleep Lab", OfficeAddress = new AddressDC { City = "Erie" } };
            // AddSleepLab returns the new id, or -1 for a blank facility name, and in that case
            // nothing is added.
            Assert.Equal(-1, ListManagementFacade.AddSleepLab(new Office { FacilityName = " " }));

            int id = ListManagementFacade.AddSleepLab(lab);
            Assert.True(id > 0);
            Assert.Equal(1, AuditCount(UserAction.LocationAdded, companyId, id));
            Office stored = ListManagementFacade.GetSleepLab(id);
            Assert.Equal("Erie", stored.OfficeAddress.City);
            // The lab is read back as an office of type SleepCenter, although the input never set
            // a type.
            Assert.Equal(OfficeTypes.SleepCenter, stored.Type);

            stored.FacilityName = "Riverside Sleep Center";
            Assert.True(ListManagementFacade.UpdateSleepLab(stored));
            Assert.Equal("Riverside Sleep Center", ListManagementFacade.GetSleepLab(id).FacilityName);

            EncoreListItem item = ListManagementFacade.GetListItems(ListTypes.SleepLabList).Single();
            // Marking the list item deleted and saving it removes the lab from normal reads.
            item.IsDeleted = true;
            ListManagementFacade.SaveList(new List<EncoreListItem> { item }, ListTypes.SleepLabList);
            // GetSleepLab returns null for a deleted lab, while GetSleepLabWithDeletedState still
            // returns it with its last name.
            Assert.Null(ListManagementFacade.GetSleepLab(id));
            Assert.Equal("Riverside Sleep Center", ListManagementFacade.GetSleepLabWithDeletedState(id).FacilityName);
            // Unlike deactivation, deletion also removes the item from the full list.
            Assert.Empty(ListManagementFacade.GetListItems(ListTypes.SleepLabList));
            // Two location updates are audited: one from UpdateSleepLab and one from the deleting
            // SaveList.
            Assert.Equal(2, AuditCount(UserAction.LocationUpdated, companyId, id));
        }

        [Fact]
        public void ExternalIdsAreLookedUpPerListAndCompany()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            // The accessory is saved with external id ACC-7 in a fresh company, so it is the
            // list's only item.
            ListManagementFacade.SaveList(new List<EncoreListItem> { new EncoreListItem { Name = "Chin strap", ExternalID = "ACC-7", IsActive = true } }, ListTypes.AccessoryList);
            int id = ListManagementFacade.GetListItems(ListTypes.AccessoryList).Single().DataID;

            // External id lookups are scoped to a list type, so the same id is not found in the
            // mask list.
            Assert.True(ListManagementFacade.ExternalIDExists("ACC-7", (int)ListTypes.AccessoryList));
            Assert.False(ListManagementFacade.ExternalIDExists("ACC-7", (int)ListTypes.MaskList));
            Assert.Equal("ACC-7", ListManagementFacade.GetExternalId((int)ListTypes.AccessoryList, id));

            // After switching to the first company, the same external id and record id are no
            // longer visible: the lookup gives false and GetExternalId gives null.
            DatabaseFixture.SignInAsAdmin();
            Assert.False(ListManagementFacade.ExternalIDExists("ACC-7", (int)ListTypes.AccessoryList));
            Assert.Null(ListManagementFacade.GetExternalId((int)ListTypes.AccessoryList, id));
        }

        [Fact]
        public void UsersWithoutTheContextAreRefused()
        {
            // The support user signs in successfully but is expected to lack the context that
            // these facade calls demand.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            // Each call is wrapped in its own delegate so that Assert.All runs every one and
            // reports each call that fails to throw.
            var calls = new List<Action>
            {
                () => ListManagementFacade.SaveList(new List<EncoreListItem>(), ListTypes.MaskList),
                () => ListManagementFacade.GetListItems(ListTypes.MaskList),
                () => ListManagementFacade.GetActiveListItems(ListTypes.MaskList),
                () => ListManagementFacade.GetInsuranceProvider(1),
                () => ListManagementFacade.AddInsuranceProvider(new InsurancePlan { Name = "X" }),
                () => ListManagementFacade.UpdateInsuranceProvider(new InsurancePlan { Name = "X" }),
                () => ListManagementFacade.GetPhysician(1),
                () => ListManagementFacade.AddPhysician(new Physician()),
                () => ListManagementFacade.UpdatePhysician(new Physician()),
                () => ListManagementFacade.GetSleepLab(1),
                () => ListManagementFacade.GetSleepLabWithDeletedState(1),
                () => ListManagementFacade.AddSleepLab(new Office()),
                () => ListManagementFacade.UpdateSleepLab(new Office())
            };

            Assert.All(calls, call => Assert.Throws<SecurityException>(call));
        }
    }
}
