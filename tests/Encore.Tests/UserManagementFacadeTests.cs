/*
 * Integration tests that drive UserManagementFacade against a shared database and check its
 * results through the facade itself and through raw SQL on AuditLog and other tables. Most tests
 * begin by signing in as administrator of a freshly created company through DatabaseFixture, so
 * the users, offices and audit rows they count start from an empty company. CreateUser adds
 * clinicians to the signed-in administrator's office, and AuditCount counts audit rows for one
 * action and user. Several tests call SecurityFacade.Authenticate partway through, which switches
 * the signed-in user for the calls that follow. The last test signs in as the support account and
 * expects each listed call to be refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Encore.Exception;
using Xunit;

namespace Encore.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests do not race on the
    /// database or on the sign-in state reached through SecurityFacade.
    /// </summary>
    [Collection("Database")]
    public class UserManagementFacadeTests
    {
        /// <summary>
        /// Serves as both the password and its confirmation in CreateUser, and as the old password
        /// in the refused ChangePassword call.
        /// </summary>
        private const string Password = "Secret#2026";

        /// <summary>
        /// The enum is cast to int so it can be compared with the numeric UserAction column, and
        /// the parameter names must match the anonymous object's property names.
        /// </summary>
        private static int AuditCount(UserAction action, int userId)
        {
            return DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE UserAction = @action AND UserId = @userId",
                new { action = (int)action, userId });
        }

        /// <summary>Creates a user of the signed-in administrator's office through the facade.</summary>
        private static UserPersonProfile CreateUser()
        {
            // A unique username keeps repeated runs on the shared database from failing with
            // errUserNameExists.
            UserPersonProfile profile = new UserPersonProfile
            {
                Username = DatabaseFixture.UniqueName("user."),
                Password = Password,
                WhoAmI = new Person { FirstName = "Dana", LastName = "Clark" },
                Roles = new List<EncoreRoleType> { EncoreRoleType.Clinician }
            };
            profile.WhoAmI.PersonsOffice.Id = SecurityFacade.CurrentIdentity.OfficeId;
            // The second argument is the confirmation, checked against profile.Password; a
            // successful create fills profile.WhoAmI.Id, which callers use as the user id.
            Assert.True(UserManagementFacade.CreateUser(profile, Password, false).IsValid);
            return profile;
        }

        [Fact]
        public void CreatedUsersSignInAndAreChangedWithAudit()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            UserPersonProfile profile = CreateUser();
            // The colleague is only there to be a user that the clinician, once signed in, may not
            // lock.
            UserPersonProfile colleague = CreateUser();
            int userId = profile.WhoAmI.Id;
            Assert.Equal(1, AuditCount(UserAction.AddUser, userId));
            UserPersonProfile stored = UserManagementFacade.GetUser(profile.Username);
            Assert.Equal("Clark", stored.WhoAmI.LastName);
            Assert.Equal(new[] { EncoreRoleType.Clinician }, stored.Roles);
            // UpdateUser looks the user up by the name it is stored under, while stored.Username
            // carries the new name.
            string originalName = profile.Username;

            stored.Username = DatabaseFixture.UniqueName("renamed.");
            stored.Password = "Changed#2026";
            // The third argument repeats the new password as the confirmation.
            Assert.True(UserManagementFacade.UpdateUser(stored, originalName, "Changed#2026", false).IsValid);
            EntitySettings settings = new EntitySettings();
            settings.AddOrUpdateEntitySetting(9, 0, EntitySettingDefinitions.MinHoursPerDay, EntityHierarchyLevel.User);
            stored.Password = null;
            Assert.True(UserManagementFacade.UpdateUserAndSettings(stored, stored.Username, null, settings, false).IsValid);
            Assert.Equal(9, AppConfigFacade.Factory().GetEntitySettings(new[] { EntitySettingDefinitions.MinHoursPerDay }, EntityHierarchyLevel.User, userId).Single().GetValue<int>());
            // Both updates log UpdateUser, giving two rows, while the settings change adds a
            // separate ModifyEntitySettings row.
            Assert.Equal(2, AuditCount(UserAction.UpdateUser, userId));
            Assert.Equal(1, AuditCount(UserAction.ModifyEntitySettings, userId));

            // From here on the renamed clinician is the signed-in user, and CurrentUserCompanyID
            // confirms that user belongs to the new company.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(stored.Username, "Changed#2026"));
            Assert.Equal(companyId, SecurityFacade.CurrentUserCompanyID);
            // The clinician may not update and lock another user's account but may lock its own,
            // which IsUserAccountLocked then confirms.
            Assert.Throws<SecurityException>(() => UserManagementFacade.UpdateUserAndLock(colleague, colleague.Username, null, false));
            Assert.True(UserManagementFacade.UpdateUserAndLock(stored, stored.Username, null, false).IsValid);
            Assert.True(SecurityFacade.IsUserAccountLocked(stored.Username));
        }

        [Fact]
        public void CreateUserReturnsTheBrokenRules()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            UserPersonProfile taken = CreateUser();
            // A name with a space and a three-character password without a digit break several
            // rules at once; no role is set.
            UserPersonProfile profile = new UserPersonProfile { Username = "bad name", Password = "abc" };
            profile.WhoAmI.PersonsOffice.Id = 1;

            // Assert.Equal compares the sequences in order, so the facade must report the broken
            // rules in exactly this order; "abd" differs from "abc" to trigger the mismatch, and
            // office id 1 still yields errOfficeRequired.
            Assert.Equal(new[] { "errUserNameInvalid", "errPasswordConfirmMismatch", "errPasswordTooShort", "errPasswordNeedsLetterAndDigit", "errOfficeRequired", "errRoleRequired" },
                UserManagementFacade.CreateUser(profile, "abd", false).Select(r => r.Key));
            // This second attempt fixes every rule except the duplicate name and length: "Short#1"
            // has a letter and a digit and matches its confirmation, yet at seven characters it is
            // still reported too short.
            profile.Username = taken.Username;
            profile.Password = "Short#1";
            profile.WhoAmI.PersonsOffice.Id = SecurityFacade.CurrentIdentity.OfficeId;
            profile.Roles.Add(EncoreRoleType.Clinician);
            Assert.Equal(new[] { "errUserNameExists", "errPasswordTooShort" },
                UserManagementFacade.CreateUser(profile, "Short#1", true).Select(r => r.Key));
            // Only the administrator and the taken user exist, so neither failed create added a
            // user.
            Assert.Equal(2, UserManagementFacade.GetAllEncoreUsers().Count);
        }

        [Fact]
        public void PasswordsAreChangedResetAndGenerated()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            UserPersonProfile clinician = CreateUser();
            UserPersonProfile other = CreateUser();
            string randomPassword = UserManagementFacade.CreateRandomPassword();
            // Checks the minimum shape of a generated password: at least six characters, with at
            // least one digit and one letter.
            Assert.True(randomPassword.Length >= 6 && randomPassword.Any(char.IsDigit) && randomPassword.Any(char.IsLetter));

            // ResetPassword returns the temporary password; authenticating with it also signs the
            // clinician in for the rest of the test.
            string temporary = UserManagementFacade.ResetPassword(clinician.Username);
            Assert.Equal(1, AuditCount(UserAction.ResetPassword, clinician.WhoAmI.Id));
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(clinician.Username, temporary));

            // With the clinician signed in, changing another user's password throws even though
            // the old password given is correct.
            Assert.Throws<SecurityException>(() => UserManagementFacade.ChangePassword(other.Username, Password, "Other#2027", "Other#2027", false));
            string enhanced = UserManagementFacade.CreateEnhancedRandomPassword();
            // This overload takes a reason and logs ChangeUserPasswordReason alongside
            // ChangePassword, one row each.
            Assert.True(UserManagementFacade.ChangePassword(clinician.Username, temporary, enhanced, enhanced, PasswordChangeReason.UserExpired, true).IsValid);
            Assert.Equal(1, AuditCount(UserAction.ChangePassword, clinician.WhoAmI.Id));
            Assert.Equal(1, AuditCount(UserAction.ChangeUserPasswordReason, clinician.WhoAmI.Id));
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(clinician.Username, enhanced));
        }

        [Fact]
        public void PrincipalsAndRolesComeFromTheDatabase()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            UserPersonProfile clinician = CreateUser();
            // Captured while the administrator is still signed in; this test never switches users.
            string admin = SecurityFacade.CurrentIdentity.Name;

            // An identity with an authentication type yields an authenticated principal carrying
            // the stored user id, while an unknown name throws SecurityException.
            EncorePrincipal principal = UserManagementFacade.GetUserPrincipal(new GenericIdentity(clinician.Username, "Forms"));
            Assert.True(principal.Identity.IsAuthenticated);
            Assert.Equal(clinician.WhoAmI.Id, principal.EncoreIdentity.UserId);
            Assert.Throws<SecurityException>(() => UserManagementFacade.GetUserPrincipal(new GenericIdentity("nobody.here")));
            Assert.Equal(new[] { EncoreRoleType.Clinician }, UserManagementFacade.GetUserPrincipal(clinician.Username).Roles);
            Assert.Equal(new[] { EncoreRoleType.Clinician }, UserManagementFacade.GetUserRolesAsTypes(clinician.Username));
            Assert.Equal(new[] { EncoreRoleType.Clinician }, UserManagementFacade.GetUsersRoles(clinician.Username));
            // The current user is still the administrator, whose only role is SystemAdministrator.
            Assert.Equal(new[] { EncoreRoleType.SystemAdministrator }, UserManagementFacade.GetCurrentUsersRoles());
            Assert.Equal(admin, UserManagementFacade.GetCurrentUser().Identity.Name);
            Assert.Equal(SecurityFacade.CurrentIdentity.UserId, UserManagementFacade.GetCurrentUserId());
            Assert.Same(SecurityFacade.CurrentIdentity, UserManagementFacade.GetCurrentUserIdentity());

            // GetRoles returns role names in a fixed order; the assignable lists leave out
            // ProductSupport, the DME office type also leaves out Physician, and SleepCenter
            // allows the same four as the call without an office type.
            Assert.Equal(new[] { "SystemAdministrator", "Clinician", "ProductSupport", "Physician", "ClinicalAssistant" }, UserManagementFacade.GetRoles());
            Assert.Equal(new[] { EncoreRoleType.SystemAdministrator, EncoreRoleType.Clinician, EncoreRoleType.Physician, EncoreRoleType.ClinicalAssistant },
                UserManagementFacade.GetAllRolesAllowedToBeAssigned(EncoreRoleType.SystemAdministrator));
            Assert.Equal(new[] { EncoreRoleType.SystemAdministrator, EncoreRoleType.Clinician, EncoreRoleType.ClinicalAssistant },
                UserManagementFacade.GetAllRolesAllowedToBeAssigned(EncoreRoleType.SystemAdministrator, OfficeTypes.DME));
            Assert.Equal(new[] { EncoreRoleType.SystemAdministrator, EncoreRoleType.Clinician, EncoreRoleType.Physician, EncoreRoleType.ClinicalAssistant },
                UserManagementFacade.GetAllRolesAllowedByOfficeType(OfficeTypes.SleepCenter));
        }

        [Fact]
        public void UsersAreFoundByOfficeRoleAndStateAndMoved()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int officeId = SecurityFacade.CurrentIdentity.OfficeId;
            UserPersonProfile clinician = CreateUser();
            UserPersonProfile inactive = CreateUser();
            // Deactivating through UpdateUser with a null password leaves that password unchanged.
            inactive.IsActive = false;
            inactive.Password = null;
            Assert.True(UserManagementFacade.UpdateUser(inactive, inactive.Username, null, false).IsValid);
            int id = clinician.WhoAmI.Id;

            Assert.Equal(clinician.Username, UserManagementFacade.GetProfile(id).Username);
            Assert.Equal("Dana", UserManagementFacade.GetPersonByUserId(id).FirstName);
            Assert.Equal(companyId, UserManagementFacade.GetPersonDataByUserId(id).CompanyId);
            // The inactive user is the only one with that status in the new company.
            Assert.Equal(new[] { inactive.Username }, UserManagementFacade.GetUsersByStatus(UserStatus.Inactive));
            // The office holds the administrator, the clinician and the inactive user: two are
            // active, two hold the Clinician role whatever their status, and three are counted
            // under UserStatus.All.
            Assert.Equal(2, UserManagementFacade.GetUsersByOffice(officeId, UserStatus.Active).Count);
            Assert.Equal(2, UserManagementFacade.GetUsersByOffice(officeId, EncoreRoleType.Clinician).Count);
            Assert.Single(UserManagementFacade.GetUsersByRole(EncoreRoleType.Clinician, OfficeTypes.DME, UserStatus.Active));
            Assert.Equal(3, UserManagementFacade.GetUserBriefsByOffice(officeId, UserStatus.All).Count);
            // Only the administrator holds SystemAdministrator in this office.
            Assert.Single(UserManagementFacade.GetUserBriefsByOfficeAndRole(officeId, EncoreRoleType.SystemAdministrator));
            Assert.Equal(companyId, UserManagementFacade.GetCompanyIDByUsername(clinician.Username));
            Assert.Equal(clinician.Username, UserManagementFacade.GetUser(new EncoreIdentity { Name = clinician.Username, AuthenticationType = "Forms" }).Username);

            int total;
            // With both numbers set to 2, the three users sorted by name fill one page of two and
            // leave a single row for the second page, while total reports all three.
            List<UserSearchResult> page = UserManagementFacade.GetUsersSearchResultsByOffice(officeId, 2, 2, new GridView { SortColumn = "UserName", SortDescending = true }, out total);
            Assert.Equal(3, total);
            Assert.Single(page);

            // RETURNING gives back the new office's id in a single statement.
            int newOffice = DatabaseFixture.Sql<int>("INSERT INTO Office (CompanyId, OfficeGuid, Name, OfficeType) VALUES (@companyId, @guid, 'Branch', 1) RETURNING OfficeId",
                new { companyId, guid = Guid.NewGuid().ToString() });
            // Both existing users are moved, so the call returns true.
            Assert.True(UserManagementFacade.UpdateUsersOffice(newOffice, new List<int> { id, inactive.WhoAmI.Id }));
            Assert.Equal(newOffice, UserManagementFacade.GetProfile(id).WhoAmI.PersonsOffice.Id);
            // One id with no user makes the call return false, and the existing user stays in the
            // branch office, so nothing was moved back.
            Assert.False(UserManagementFacade.UpdateUsersOffice(officeId, new List<int> { id, 99999 }));
            Assert.Equal(newOffice, UserManagementFacade.GetProfile(id).WhoAmI.PersonsOffice.Id);
        }

        [Fact]
        public void PreferencesAreStoredPerUserWithTheirTypes()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            UserPersonProfile clinician = CreateUser();

            Assert.True(UserManagementFacade.SetUserPreferences(new List<KeyValuePair<int, object>> { new KeyValuePair<int, object>(1, 25) }));
            UserManagementFacade.SetUserPreference(1, 50, clinician.WhoAmI.Id);
            Assert.True(UserManagementFacade.SetUserPreference(8, PatientSearchType.MyPatients));

            IDictionary<int, object> preferences = UserManagementFacade.GetUserPreferences();
            // The administrator reads 25, not the clinician's 50, so preferences are kept per
            // user.
            Assert.Equal(25, preferences[1]);
            // The value comes back as the enum rather than its number, since a boxed int would not
            // equal the enum here.
            Assert.Equal(PatientSearchType.MyPatients, UserManagementFacade.GetUserPreferenceValue(8));
            // A preference that was never set reads as null unless a default is given.
            Assert.Null(UserManagementFacade.GetUserPreferenceValue(4));
            Assert.Equal("default", UserManagementFacade.GetUserPreferenceValue(4, "default"));
            Assert.Equal(50, UserManagementFacade.GetUserPreferences(clinician.WhoAmI.Id)[1]);
        }

        [Fact]
        public void PhysiciansTheirInvitationsAndWhoMaySeeThem()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            Physician physician = new Physician { AssociatedPerson = new Person { FirstName = "Lee", LastName = "Morgan" }, GroupPractice = "Lakeside" };
            // AddPhysician fills AssociatedPerson.Id, which serves as the physician id below.
            Assert.True(ListManagementFacade.AddPhysician(physician).IsValid);
            int physicianId = physician.AssociatedPerson.Id;
            UserPersonProfile clinician = CreateUser();

            Assert.Equal("Morgan", UserManagementFacade.GetPhysician(physicianId).AssociatedPerson.LastName);
            Assert.Single(UserManagementFacade.GetPhysicians(companyId));
            // "Lake" matches the start of the group practice but not the last name.
            Assert.Single(UserManagementFacade.GetPhysiciansByFilter(PhysicianSearchType.GroupPractice, "Lake"));
            Assert.Empty(UserManagementFacade.GetPhysiciansByFilter(PhysicianSearchType.LastName, "Lake"));

            // Authorizing and then unauthorizing the same id leaves the clinician with no
            // authorized physicians.
            UserManagementFacade.AuthorizePhysicians(clinician.Username, new List<int> { physicianId });
            Assert.Equal(physicianId, UserManagementFacade.GetAuthorizedPhysicians(clinician.Username).Single().AssociatedPerson.Id);
            UserManagementFacade.UnauthorizePhysicians(clinician.Username, new List<int> { physicianId });
            Assert.Empty(UserManagementFacade.GetAuthorizedPhysicians(clinician.Username));

            PhysicianInvitation invitation = new PhysicianInvitation { CompanyId = companyId, PhysicianId = physicianId, Email = "lee@lakeside.example" };
            // Inserting fills InvitationGuid, and the invitation stays unconfirmed until
            // ConfirmPhysicianInvitation is called.
            UserManagementFacade.InsertPhysicianInvitation(invitation);
            Assert.False(UserManagementFacade.GetPhysicianInvitation(invitation.InvitationGuid).Confirmed);
            UserManagementFacade.ConfirmPhysicianInvitation(invitation);
            Assert.True(UserManagementFacade.GetPhysicianInvitation(invitation.InvitationGuid).Confirmed);

            UserPersonProfile profile = new UserPersonProfile { Username = DatabaseFixture.UniqueName("doctor."), Password = "Doctor#2026", WhoAmI = new Person { FirstName = "Kim", LastName = "Ortiz" } };
            profile.WhoAmI.PersonsOffice.Id = SecurityFacade.CurrentIdentity.OfficeId;
            // Repeating the call with the same profile returns false rather than throwing.
            Assert.True(UserManagementFacade.CreatePhysicianFromProfile(profile));
            Assert.False(UserManagementFacade.CreatePhysicianFromProfile(profile));
            profile.WhoAmI.LastName = "Ortiz-Lane";
            Assert.True(UserManagementFacade.UpdatePhysicianProfile(profile.Username, profile));
            // The count includes the physician added at the start and the one created from the
            // profile.
            Assert.Equal(2, UserManagementFacade.GetPhysicians(companyId).Count);
            // The created physician can sign in with the profile password and holds only the
            // Physician role.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(profile.Username, "Doctor#2026"));
            Assert.Equal(new[] { EncoreRoleType.Physician }, SecurityFacade.CurrentPrincipal.Roles);
        }

        [Fact]
        public void UserGridViewsAreTheUsersOwn()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            // The view starts from the grid settings returned for "UserSearch".
            GridView view = new GridView { GridViewName = "My list", GridViewType = GridViewType.UserView, Settings = UserManagementFacade.GetGridSettings("UserSearch") };
            int viewId = UserManagementFacade.SaveGridView(view);
            int userId = SecurityFacade.CurrentIdentity.UserId;

            // The entry's Value is the view's name, and GridViewType.All also returns views of
            // type UserView.
            Assert.Equal("My list", UserManagementFacade.GetUserUserGridViews("UserSearch", GridViewType.All).Single().Value);
            IDictionary<int, string> available = UserManagementFacade.GetAvailableUserGridViews("UserSearch");
            // The available views include both the user's own view and the default one.
            Assert.True(available.ContainsKey(viewId) && available.ContainsKey(UserManagementFacade.GetDefaultGridView("UserSearch").GridViewID));
            view = UserManagementFacade.GetGridView(viewId);
            view.GridViewName = "Mine";
            // Saving a view that already has an id updates it and returns the same id.
            Assert.Equal(viewId, UserManagementFacade.SaveGridView(view));
            Assert.True(UserManagementFacade.DeleteGridView(viewId));
            Assert.Empty(UserManagementFacade.GetUserUserGridViews("UserSearch", GridViewType.UserView));
            // Each of the three operations logs one audit row: adding with the first name, editing
            // with the new name, and deleting with "GridViewID: " followed by the id.
            Assert.Equal(3, DatabaseFixture.Sql<int>(
                "SELECT COUNT(*) FROM AuditLog WHERE CompanyId = @companyId AND UserId = @userId AND ((UserAction = @add AND Details = 'My list') OR (UserAction = @edit AND Details = 'Mine') OR (UserAction = @delete AND Details = @deleted))",
                new { add = (int)UserAction.AddGridView, edit = (int)UserAction.EditGridView, delete = (int)UserAction.DeleteGridView, companyId, userId, deleted = "GridViewID: " + viewId }));
        }

        [Fact]
        public void PriorityItemsAreListedAndAcknowledged()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int userId = SecurityFacade.CurrentIdentity.UserId;
            // The patient is added with the administrator's user id, and the notifications below
            // belong to that patient.
            Patient patient = DatabaseFixture.AddPatient(userId);
            int patientId = patient.PatientID;
            // Two notifications are priority and one is not, so only the first two appear as
            // priority items.
            DatabaseFixture.Sql<int>(
                @"INSERT INTO PatientNotification (PatientId, Category, Message, IsPriority, Created) VALUES
                  (@patientId, 1, 'Not compliant', 1, datetime('now')), (@patientId, 2, 'High leak', 1, datetime('now')), (@patientId, 2, 'Info', 0, datetime('now'))",
                new { patientId });
            string userName = SecurityFacade.CurrentIdentity.Name;

            // The non-priority row is left out, giving two items under MyPatients.
            Assert.Equal(2, UserManagementFacade.GetPriorityItemsByUser(userName, NotificationCategory.All, PatientSearchType.MyPatients).Count);
            // Only "High leak" comes back for the Therapy category, and the item carries its
            // patient's details.
            IList<PriorityItem> therapy = UserManagementFacade.GetPriorityItemsByUser(userName, NotificationCategory.Therapy, PatientSearchType.AllPatients);
            Assert.Equal("High leak", therapy.Single().Message);
            Assert.Equal(patient.LastName, therapy.Single().Patient.LastName);
            // No items are returned when searching by patient group.
            Assert.Empty(UserManagementFacade.GetPriorityItemsByUser(userName, NotificationCategory.All, PatientSearchType.PatientGroupPatients));

            // Acknowledged items drop out of later lists, and one acknowledgement audit row is
            // written for the patient.
            UserManagementFacade.MarkPriorityItemsAsAcknowledged(therapy);
            Assert.Equal("Not compliant", UserManagementFacade.GetPriorityItemsByUser(userName, NotificationCategory.All, PatientSearchType.AllPatients).Single().Message);
            Assert.Equal(1, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE UserAction = @action AND PatientId = @patientId AND CompanyId = @companyId",
                new { action = (int)UserAction.AcknowledgeNotificationsItems, patientId, companyId }));
        }

        [Fact]
        public void UsersWithoutTheContextAreRefused()
        {
            // The support account signs in successfully, but each call below must still be
            // refused.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            var calls = new List<Action>
            {
                () => UserManagementFacade.CreateUser(new UserPersonProfile(), "x", false),
                () => UserManagementFacade.UpdateUser(new UserPersonProfile(), "sysadmin", "x", false),
                () => UserManagementFacade.ResetPassword("sysadmin"),
                () => UserManagementFacade.CreateRandomPassword(),
                () => UserManagementFacade.GetAllEncoreUsers(),
                () => UserManagementFacade.GetRoles(),
                () => UserManagementFacade.GetUser("sysadmin"),
                () => UserManagementFacade.GetUsersByOffice(1, UserStatus.All),
                () => UserManagementFacade.GetUsersSearchResultsByOffice(1, 1, 10, null, out _),
                () => UserManagementFacade.UpdateUsersOffice(1, new List<int>()),
                () => UserManagementFacade.TransferPatient(1, 1, 2),
                () => UserManagementFacade.GetPriorityItemsByUser("sysadmin", NotificationCategory.All, PatientSearchType.AllPatients)
            };

            // Assert.All runs every call and reports each one that does not throw
            // SecurityException.
            Assert.All(calls, call => Assert.Throws<SecurityException>(call));
        }
    }
}
