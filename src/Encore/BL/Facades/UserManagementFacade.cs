/*
 * Static entry point for user accounts, passwords, roles, physicians, user preferences, patient
 * groups, priority items and saved grid views. The static constructor resolves the data-access
 * objects from DIContext by name, builds the helper objects and loads grid settings once. Many
 * public methods first check the caller's permission through SecurityFacade.IsAuthorized, often
 * comparing against the EncoreIdentity on Thread.CurrentPrincipal. They then delegate to
 * UserManagement, OfficeManagement, a data-access object or the notifications service. After a
 * successful change they write an AuditBL entry, using the caller's company and the affected
 * office and user. Other methods pass straight through with no permission check, so any caller
 * gating has to happen before them.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Reflection;
using System.Collections;
using Encore.Auditor;
using Encore.BL.Security;

using Encore.BL.Interface.Notification;
using Encore.BL.Validation;
using Encore.BL.Wrappers;
using Encore.DataContainers.People;
using Encore.DAL.SQLServer;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.Security;
using Encore.Exception;
using Encore.DataContainers.Settings;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Encore.DAL.Interface.Settings;
using Encore.DAL.Interface;
using Encore.DI;
using Encore.Logger;
namespace Encore.BL.Facades
{
    /// <summary>
    /// All state is static and shared by every caller and thread for the life of the app domain,
    /// and the static constructor sets it once before first use.
    /// </summary>
    public static class UserManagementFacade
    {
        #region Fields (10) 

        /// <summary>
        /// Data access used for identities, roles, physicians, invitations, patient groups and
        /// company lookups.
        /// </summary>
        static IUserDataAccess _iuda;
        /// <summary>
        /// Grid-view storage; its grid settings are loaded once in the static constructor.
        /// </summary>
        static ISettingsDataAccess _settingsDataAccess;
        /// <summary>
        /// Patient data access, used for patient briefs, transfers and looking up a patient's
        /// company.
        /// </summary>
        static IPatientDataAccess _ipda;
        static IAppConfigDataAccess _iacda;
        static IPersonDataAccess _personDataAccess;
        static AppConfigFacade _appConfigManager;
        static UserFacade _userManager;
        static OfficeManagement _officeManagement;
        /// <summary>
        /// Shared instance used by most account methods; the preference methods build a new
        /// UserManagement on each call instead.
        /// </summary>
        private static UserManagement _userManagement;
        /// <summary>
        /// Notifications service behind the priority-item methods.
        /// </summary>
        static INotifications _notificationsManager;
        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Runs once, before the first member access. If any DIContext lookup, cast or
        /// LoadGridSettings call throws, the runtime raises TypeInitializationException, and every
        /// later use of this class fails the same way.
        /// </summary>
        static UserManagementFacade()
        {
            _iuda = (IUserDataAccess)DIContext.GetObject("UserDataAccess");
            _settingsDataAccess = (ISettingsDataAccess)DIContext.GetObject("SettingsDataAccess");
            _ipda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            _iacda = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");
            _personDataAccess = (IPersonDataAccess)DIContext.GetObject("PersonDataAccess");
            _appConfigManager = AppConfigFacade.Factory();
            _userManager = UserFacade.Factory();
            _officeManagement = new OfficeManagement();
            _userManagement = new UserManagement();
            _notificationsManager = (INotifications)DIContext.GetObject("Notifications");
            // Grid settings are loaded here so they are already in place before any grid-view
            // method below runs.
            _settingsDataAccess.LoadGridSettings();
        }

        #endregion Constructors 

        #region Methods (71) 

        // Public Methods (69) 

        public static ValidationResults ChangePassword(string userName, string oldPassword, string newPassword,
            string newPasswordConfirm, bool enhancedPasswordEnabled)
        {
            //check to see if the user is authorized to change the password
            // Only System Admins can change other ID's passwords
            string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
            // A caller may always change their own password. Changing someone else's needs
            // SystemSettings.MaintainUsers. The string comparison is ordinal and case-sensitive,
            // so a caller "jdoe" changing "JDoe" is treated as a different user and needs the
            // permission.
            if (user != userName && !SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                Log.LogDebug("Unauthorized access denied in ChangePassword. User " + user + " attempting to change password for user " + userName + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Rule failures such as a mismatched confirmation come back in ValidationResults
            // rather than as exceptions, so callers must check IsValid.
            ValidationResults results = _userManagement.ChangePassword(userName, oldPassword, newPassword, newPasswordConfirm, enhancedPasswordEnabled);

            // Only a successful change is audited; invalid results return with no audit entry.
            if (results.IsValid)
            {
                var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                // Falls back to company 0 when the identity is not an EncoreIdentity.
                int companyId = (identity != null ? identity.CompanyId : 0);
                int officeId;
                int userId;
                // The password has already changed at this point, so a failed profile lookup must
                // not abort the call. Any exception is swallowed, and the audit is written with
                // office and user id 0.
                try
                {
                    UserPersonProfile profile = _userManagement.GetUserByName(userName);
                    officeId = profile.WhoAmI.PersonsOffice.Id;
                    userId = profile.WhoAmI.Id;
                }
                catch (System.Exception)
                {
                    officeId = userId = 0;
                }
                AuditBL.LogAudit(UserAction.ChangePassword, companyId, officeId, userId, 0, string.Empty);
            }
            return results;
        }

        /// <summary>
        /// Runs the base overload first, so the permission check, the change and its ChangePassword
        /// audit all happen there. Only a valid result for reason UserExpired adds a second
        /// ChangeUserPasswordReason entry; every other reason code adds nothing.
        /// </summary>
        public static ValidationResults ChangePassword(string userName, string oldPassword, string newPassword,
            string newPasswordConfirm, PasswordChangeReason reasonCode, bool enhancedPasswordEnabled)
        {
            ValidationResults results = ChangePassword(userName, oldPassword, newPassword, newPasswordConfirm, enhancedPasswordEnabled);

            if (results.IsValid)
            {
                switch (reasonCode)
                {
                    case PasswordChangeReason.UserExpired:
                        // Repeats the base overload's audit context lookup: company from the
                        // identity or 0, and office and user from the profile or 0 if the lookup
                        // throws.
                        var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                        int companyId = (identity != null ? identity.CompanyId : 0);
                        int officeId;
                        int userId;
                        try
                        {
                            UserPersonProfile profile = _userManagement.GetUserByName(userName);
                            officeId = profile.WhoAmI.PersonsOffice.Id;
                            userId = profile.WhoAmI.Id;
                        }
                        catch (System.Exception)
                        {
                            officeId = userId = 0;
                        }
                        AuditBL.LogAudit(UserAction.ChangeUserPasswordReason, companyId, officeId, userId, 0, string.Empty);
                        break;
                }
            }
            return results;
        }

        public static string ResetPassword(string userName)
        {
            //check to see if the user is authorized to change the password
            // Only System Admins can change other ID's passwords
            string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
            // Same self-or-MaintainUsers rule as ChangePassword, using the same case-sensitive
            // name comparison.
            if (user != userName && !SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                Log.LogDebug("Unauthorized access denied in ResetPassword. User " + user + " attempting to reset password for user " + userName + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Returns the temporary password produced by UserManagement to the caller. If the
            // reset throws, the exception propagates and nothing is audited.
            string tempPassword = _userManagement.ResetPassword(userName);

            // There is no validity result to test here, so the ResetPassword audit is written
            // whenever the reset call returned.
            var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int companyId = (identity != null ? identity.CompanyId : 0);
            int officeId, userId;
            // Profile lookup failures are swallowed so the audit still records the reset, with
            // office and user id 0.
            try
            {
                UserPersonProfile profile = _userManagement.GetUserByName(userName);
                officeId = profile.WhoAmI.PersonsOffice.Id;
                userId = profile.WhoAmI.Id;
            }
            catch (System.Exception)
            {
                officeId = userId = 0;
            }
            AuditBL.LogAudit(UserAction.ResetPassword, companyId, officeId, userId, 0, string.Empty);
            return tempPassword;
        }
        
        /// <summary>
        /// Generating a random password requires SystemSettings.MaintainUsers; the caller's name is
        /// read only for the debug log line.
        /// </summary>
        public static string CreateRandomPassword()
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in CreateRandomPassword. User " + user + " attempting to create a random password.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.CreateRandomPassword();
        }

        /// <summary>
        /// Unlike CreateRandomPassword, this calls a static UserManagement method and performs no
        /// permission check.
        /// </summary>
        public static string CreateEnhancedRandomPassword()
        {
            return UserManagement.CreateEnhancedRandomPassword();
        }

        /// <summary>
        /// Builds the principal for a freshly authenticated identity. It loads the EncoreIdentity
        /// by name and rejects an unknown or invalid one with SecurityException. It then sets the
        /// patient-group filter flag, marks the identity authenticated with the incoming
        /// authentication type, and wraps it with the user's roles.
        /// </summary>
        public static EncorePrincipal GetUserPrincipal(IIdentity identity)
        {
            EncoreIdentity identityUser = _iuda.GetIdentity(identity.Name);
            if (identityUser == null || !identityUser.IsValid())
            {
                // The message carries the name but not the reason, so a missing user and an
                // invalid one produce the same text.
                string message = String.Format("SecurityAccess: Invalid Username({0}), UserId invalid", identity.Name);
                throw new SecurityException(message);
            }

            // The setting is read at Facility level for the user's company. Any failure, including
            // a missing setting, is logged and skipped, so IsPatientGroupFilterEnabled keeps
            // whatever value the loaded identity already had, and login continues.
            try
            {
                EntitySettings entitySettings = _iacda.GetEntitySettings(new[] { EntitySettingDefinitions.PatientGroupEnabled }, EntityHierarchyLevel.Facility, identityUser.CompanyId, false);
                identityUser.IsPatientGroupFilterEnabled = entitySettings.GetSettingByDefinition(EntitySettingDefinitions.PatientGroupEnabled).GetValue<bool>();
            }
            catch (System.Exception ex)
            {
                Log.LogError("GetUserPrincipal(IIdentity identity)  :  Unable to retrieve patient group enalbed setting from database. Non fatal error setting will default to false", ex, typeof(UserManagementFacade));
            }

            // Marking happens only after the validity check and settings read, so a rejected
            // identity is never marked authenticated.
            identityUser.MarkAuthenticated(identity.AuthenticationType);

            // Roles are fetched straight from data access by name, with no permission check,
            // because the principal does not exist yet.
            return new EncorePrincipal(identityUser, GetUserRolesAsTypes(identityUser.Name));
        }

        /// <summary>
        /// This overload delegates entirely to UserManagement and performs no permission check
        /// here.
        /// </summary>
        public static EncorePrincipal GetUserPrincipal(string userName)
        {
            return _userManagement.GetEncorePrincipal(userName);
        }

        /// <summary>
        /// Ungated role lookup used while building principals. GetUsersRoles is the gated
        /// equivalent, requiring MaintainUsers.
        /// </summary>
        public static IList<EncoreRoleType> GetUserRolesAsTypes(string username)
        {
            return _iuda.GetUserRoles(username);
        }

        /// <summary>
        /// This and the next three physician invitation and profile methods pass directly to user
        /// data access with no permission check.
        /// </summary>
        public static PhysicianInvitation GetPhysicianInvitation(Guid invitationGuid)
        {
            return _iuda.GetPhysicianInvitation(invitationGuid);
        }

        public static bool UpdatePhysicianProfile(string oldUserName, UserPersonProfile profile)
        {
            return _iuda.UpdatePhysicianFromProfile(oldUserName, profile);
        }

        public static bool CreatePhysicianFromProfile(UserPersonProfile phy)
        {
            return _iuda.CreatePhysicianFromProfile(phy);
        }

        public static void ConfirmPhysicianInvitation(PhysicianInvitation physicianInvitation)
        {
            _iuda.ConfirmPhysicianInvitation(physicianInvitation);
        }

        /// <summary>
        /// Returns SecurityFacade's principal rather than reading Thread.CurrentPrincipal directly.
        /// </summary>
        public static EncorePrincipal GetCurrentUser()
        {
            return SecurityFacade.CurrentPrincipal;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the thread identity is not an
        /// EncoreIdentity, and NullReferenceException if no principal is set.
        /// </summary>
        public static int GetCurrentUserId()
        {
            return ((EncoreIdentity)Thread.CurrentPrincipal.Identity).UserId;
        }

        /// <summary>
        /// Same cast as GetCurrentUserId, so the same exceptions apply when the thread identity is
        /// not an EncoreIdentity.
        /// </summary>
        public static EncoreIdentity GetCurrentUserIdentity()
        {
            return (EncoreIdentity)Thread.CurrentPrincipal.Identity;
        }

        /// <summary>
        /// Listing every user requires SystemSettings.MaintainUsers.
        /// </summary>
        public static IList<UserBrief> GetAllEncoreUsers()
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetAllEncoreUsers. User " + user + " attempting ro retrieve all Encore users.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetAllEncoreUsers();
        }

        /// <summary>
        /// Both overloads of this method require MaintainUsers; this one filters assignable roles
        /// by the creator's role only.
        /// </summary>
        public static IList<EncoreRoleType> GetAllRolesAllowedToBeAssigned(EncoreRoleType creator)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetAllRolesAllowedToBeAssigned. User " + user + " attempting to get all roles allowed to be assigned with creator filter.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetAllRolesAllowedToBeAssigned(creator);
        }

        /// <summary>
        /// Adds an office-type filter on top of the creator filter; the permission rule is
        /// unchanged.
        /// </summary>
        public static IList<EncoreRoleType> GetAllRolesAllowedToBeAssigned(EncoreRoleType creator, OfficeTypes officeType)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetAllRolesAllowedToBeAssigned. User " + user + " attempting to get all roles allowed to be assigned with creator and office filter.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetAllRolesAllowedToBeAssigned(creator, officeType);
        }

        /// <summary>
        /// Delegates to UserManagement.GetAllRoles with only the office type, so the creator's role
        /// plays no part in this result.
        /// </summary>
        public static IList<EncoreRoleType> GetAllRolesAllowedByOfficeType(OfficeTypes officeType)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetAllRolesAllowedByOfficeType. User " + user + " attempting to get all roles allowed By office filter.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetAllRoles(officeType);
        }
        /// <summary>
        /// Served by OfficeManagement rather than UserManagement; requires MaintainUsers.
        /// </summary>
        public static IList<UserBrief> GetUserBriefsByOffice(int officeId, UserStatus userStatus)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetUserBriefsByOffice. User " + user + " attempting to get user briefs by office for users with a certain user status.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _officeManagement.GetUserBriefsByOffice(officeId, userStatus);
        }

        /// <summary>
        /// Either permission is enough. The call is refused only when the caller has neither
        /// PatientDetail.View nor SystemSettings.PatientAssignment; a caller with only
        /// PatientAssignment still gets the list.
        /// </summary>
        public static IList<PatientBrief> GetPatientBriefByClinician(int clinicianId, PatientBriefFilterType filter)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.View") && !SecurityFacade.IsAuthorized("SystemSettings.PatientAssignment"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetPatientBriefByClinician. User " + user + " attempting to get patient brief by clinician with ID " + clinicianId + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _ipda.GetPatientBriefByClinician(clinicianId, filter);
        }

        /// <summary>
        /// Returns role names as strings; the other role methods return EncoreRoleType values.
        /// </summary>
        public static IList<String> GetRoles()
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetRoles. User " + user + " attempting to get roles.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetRoles();
        }

        /// <summary>
        /// Status-filtered overload; the role-filtered overload further down applies the same
        /// permission rule.
        /// </summary>
        public static IList<UserPersonProfile> GetUsersByOffice(int officeId, UserStatus userStatus)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetUsersByOffice. User " + user + " attempting to get users by office using a user status filter.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _officeManagement.GetUsersByOffice(officeId,userStatus);
        }

        /// <summary>
        /// Self-or-MaintainUsers rule by user name, the same comparison as ChangePassword.
        /// </summary>
        public static UserPersonProfile GetUser(string userName)
        {
            string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
            if (user != userName && !SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                Log.LogDebug("Unauthorized access denied in GetUser. User " + user + " attempting get user person profile for " + userName + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetUserByName(userName);
        }

        /// <summary>
        /// From here to GetProfile, the person, physician and profile lookups go straight to data
        /// access with no permission check.
        /// </summary>
        public static Person GetPersonByUserId(int userId)
        {
            return _iuda.GetPersonByUserId(userId);
        }

        /// <summary>
        /// Wrapper for the DataAccess. 
        /// </summary>
        /// <param name="userId">
        /// User Id to get PersonData for
        /// </param>
        /// <returns>
        /// PersonData with the specified User Id
        /// </returns>
        public static PersonData GetPersonDataByUserId(int userId)
        {
            return _personDataAccess.GetPersonData(userId);
        }

        public static Physician GetPhysician(int physicianId)
        {
            return _iuda.GetPhysician(physicianId);
        }

        public static IList<Physician> GetPhysiciansByFilter(PhysicianSearchType searchType, string searchText)
        {
            return _iuda.GetPhysiciansByFilter(searchType, searchText);
        }

        public static IList<Physician> GetPhysicians(int companyId)
        {
            return _iuda.GetPhysicians(companyId);
        }

        public static UserPersonProfile GetProfile(int userId)
        {
            return _iuda.GetProfile(userId);
        }

        /// <summary>
        /// Checks only that the passed identity is authenticated. It does not compare it with the
        /// thread principal or require any permission, so any authenticated identity object yields
        /// its own profile.
        /// </summary>
        public static UserPersonProfile GetUser(EncoreIdentity encoreUser)
        {
            if (encoreUser.IsAuthenticated)
            {
                return _userManagement.GetUserByName(encoreUser.Name);
            }
            throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType); 
        }

        /// <summary>
        /// Requires MaintainUsers even to read one user's roles.
        /// </summary>
        public static IList<EncoreRoleType> GetUsersRoles(string userName)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetUsersRoles. User " + user + " attempting to get user roles for user " + userName + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetUserRolesAsTypes(userName);
        }

        /// <summary>
        /// Invitation insert and status lookups are ungated pass-throughs to user data access.
        /// </summary>
        public static void InsertPhysicianInvitation(PhysicianInvitation physicianInvitation)
        {
            _iuda.InsertPhysicianInvitation(physicianInvitation);
        }

        public static IList<string> GetUsersByStatus(UserStatus status)
        {
            return _iuda.GetUsersByStatus(status);
        }

        /// <summary>
        /// Requires MaintainUsers even though it returns the caller's own roles. The name comes
        /// from SecurityFacade.CurrentPrincipal rather than Thread.CurrentPrincipal.
        /// </summary>
        public static IList<EncoreRoleType> GetCurrentUsersRoles()
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetCurrentUsersRoles. User " + user + " attempting to get user roles for self.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetUserRolesAsTypes(UserManagementFacade.GetCurrentUser().Identity.Name);
        }

        /// <summary>
        /// Role-filtered overload served by OfficeManagement; requires MaintainUsers.
        /// </summary>
        public static IList<UserPersonProfile> GetUsersByOffice(int officeId, EncoreRoleType roleTypeFilter)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetUsersByOffice. User " + user + " attempting to get users by office using a role type filter.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _officeManagement.GetUsersByOffice(officeId, roleTypeFilter);
        }

        /// <summary>
        /// Filters by role, office type and status together; requires MaintainUsers.
        /// </summary>
        public static IList<UserPersonProfile> GetUsersByRole(EncoreRoleType roleType, OfficeTypes officeType, UserStatus uStatus)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetUsersByRole. User " + user + " attempting to get users by role.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetUsersByRole(roleType, officeType, uStatus);
        }

        /// <summary>
        /// Requires MaintainUsers; returns briefs rather than full profiles.
        /// </summary>
        public static IList<UserBrief> GetUserBriefsByOfficeAndRole(int officeID, EncoreRoleType roleType)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetUserBriefsByOfficeAndRole. User " + user + " attempting to get user briefs by offive and role.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _userManagement.GetUserBriefsByOfficeAndRole(officeID, roleType);
        }

        /// <summary>
        /// Saves every preference even after a failure and returns false if any save failed. For
        /// example, with three entries where only the second fails, all three are attempted and the
        /// result is false. An empty list saves nothing and returns true.
        /// </summary>
        public static bool SetUserPreferences(IList<KeyValuePair<int, object>> preferences)
        {
            bool saved = true;
            // A new UserManagement is built for this call rather than reusing the shared
            // _userManagement field.
            UserManagement userManagement = new UserManagement(); 

            foreach (KeyValuePair<int, object> pref in preferences)
            {
                if (!userManagement.SaveUserPreference(pref.Key, pref.Value))
                {
                    saved = false;
                }
            }

            return saved;
        }

        /// <summary>
        /// The two-argument overload saves for the current user resolved by UserManagement. The
        /// three-argument overload takes an explicit userID, passes it first, and discards the save
        /// result.
        /// </summary>
        public static bool SetUserPreference(int prefKey, object prefValue)
        {
            return new UserManagement().SaveUserPreference(prefKey, prefValue);
        }

        public static void SetUserPreference(int prefKey, object prefValue, int userID)
        {
            new UserManagement().SaveUserPreference(userID, prefKey, prefValue);
        }

        //since this is done off the security context, don't need to pass a userID parameter
        public static IDictionary<int, Object> GetUserPreferences()
        {
            return new UserManagement().GetUserPreferences();
        }

        /// <summary>
        /// Reads preferences of the given user rather than the current one.
        /// </summary>
        public static IDictionary<int, Object> GetUserPreferences(int userID)
        {
            return new UserManagement().GetUserPreferences(userID);
        }

        public static object GetUserPreferenceValue(int preferenceKey)
        {
            return new UserManagement().GetUserPreferenceValue(preferenceKey);
        }

        /// <summary>
        /// The defaultValue overload hands the fallback to UserManagement along with the preference
        /// key.
        /// </summary>
        public static object GetUserPreferenceValue(int userPreference, object defaultValue)
        {
            return new UserManagement().GetUserPreferenceValue(userPreference, defaultValue);
        }

        /// <summary>
        /// Physician authorization methods have no permission check. Authorize and Unauthorize
        /// differ only in the flag passed to AuthorizePhysician.
        /// </summary>
        public static IList<Physician> GetAuthorizedPhysicians(string username)
        {
            return _iuda.GetAuthorizedPhysicians(username);
        }

        public static void UnauthorizePhysicians(string username, IList physicianIDs)
        {
            // Each element of the non-generic list is unboxed to int, so any non-int element
            // throws InvalidCastException. Each id is a separate data-access call, so ids handled
            // before a throw remain changed. An empty list makes no calls.
            foreach (int id in physicianIDs)
            {
                _iuda.AuthorizePhysician(username, id, false);
            }
        }

        public static void AuthorizePhysicians(string username, IList physicianIDs)
        {
            // Same per-id loop as UnauthorizePhysicians, passing true for each id.
            foreach (int id in physicianIDs)
            {
                _iuda.AuthorizePhysician(username, id, true);
            }
        }
        
        /// <summary>
        /// Requires MaintainUsers. After the transfer, two audit entries are written for the same
        /// patient. The first, TransferPatientAway, carries the original clinician and that
        /// clinician's office. The second, TransferPatientToUser, carries the new clinician and the
        /// new clinician's office.
        /// </summary>
        public static void TransferPatient(int patientID, int originalClinician, int newClinician)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in TransferPatient. User " + user + " attempting to transfer patient with ID " + patientID + " from clinician with ID " + originalClinician + " to clinician with ID " + newClinician + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _ipda.TransferPatient(patientID, originalClinician, newClinician);
            var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int companyId = (identity != null ? identity.CompanyId : 0);
            // The office is resolved after the transfer call, by the clinician's person id.
            int officeId = _officeManagement.GetOfficeIdByPersonId(originalClinician);
            AuditBL.LogAudit(UserAction.TransferPatientAway, companyId, officeId, originalClinician, patientID,
                             string.Empty);
            AuditBL.LogAudit(UserAction.TransferPatientToUser, companyId, _officeManagement.GetOfficeIdByPersonId(newClinician), newClinician, patientID, string.Empty);

        }

        /// <summary>
        /// Company lookup by user name and the assigned-patient check are ungated pass-throughs.
        /// </summary>
        public static int GetCompanyIDByUsername(string username)
        {
            return _iuda.GetCompanyIDByUsername(username);
        }

        public static bool HasAssignedPatients(string username)
        {
            return _iuda.HasAssignedPatients(username);
        }

        /// <summary>
        /// Self-or-MaintainUsers rule by numeric user id: it compares the caller's UserId with the
        /// profile's WhoAmI.Id rather than comparing names.
        /// </summary>
        public static ValidationResults UpdateUser(UserPersonProfile userPersonProfile, string originalUsername, string confirmPwd,
            bool enhancedPasswordEnabled)
        {
            //check to see if the user is authorized to update the user
            if (((EncoreIdentity)Thread.CurrentPrincipal.Identity).UserId != userPersonProfile.WhoAmI.Id && !SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in UpdateUser. User " + user + " attempting to update user with ID " + userPersonProfile.WhoAmI.Id + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // The original user name is passed alongside the profile so UserManagement can locate
            // the record even when the profile renames it.
            ValidationResults result = _userManagement.UpdateUser(userPersonProfile, originalUsername, confirmPwd,
                                      enhancedPasswordEnabled);

            // Only a valid update is audited, under the profile's own office and person id.
            if (result.IsValid)
            {
                var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int companyId = (identity != null ? identity.CompanyId : 0);
                AuditBL.LogAudit(UserAction.UpdateUser, companyId, userPersonProfile.WhoAmI.PersonsOffice.Id, userPersonProfile.WhoAmI.Id, 0,string.Empty);
            }

            return result;
        }

        /// <summary>
        /// These patient-group methods use an as-cast without a null check. A non-EncoreIdentity
        /// thread identity therefore fails with NullReferenceException, and results are scoped to
        /// the caller's company.
        /// </summary>
        public static IList<PatientGroup> GetPatientGroupsByCurrentUserCompany()
        {
            var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            return _iuda.GetPatientGroupsByCompany(identity.CompanyId);
        }

        public static IList<PatientGroup> GetPatientGroupsByCurrentUser()
        {
            var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            // Groups are scoped to both the caller's company and the caller's user id.
            return _iuda.GetPatientGroupsAssignedToUser(identity.CompanyId, identity.UserId);
        }

        /// <summary>
        /// Applies the given group ids to the calling user within the caller's company; there is no
        /// permission check.
        /// </summary>
        public static bool UpdatePatientGroupAssignedToUser(IList<int> groupIDs)
        {
            var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            return _iuda.UpdatePatientGroupAssignedToUser(identity.CompanyId, identity.UserId, groupIDs);
        }

        /// <summary>
        /// Same self-or-MaintainUsers check and UpdateUser audit as UpdateUser; only the
        /// UserManagement call differs.
        /// </summary>
        public static ValidationResults UpdateUserAndLock(UserPersonProfile userPersonProfile, string originalUsername, string confirmPwd,
            bool enhancedPasswordEnabled)
        {
            //check to see if the user is authorized to update the user
            if (((EncoreIdentity)Thread.CurrentPrincipal.Identity).UserId != userPersonProfile.WhoAmI.Id && !SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in UpdateUserAndLock. User " + user + " attempting to update and lock account for user with ID " + userPersonProfile.WhoAmI.Id + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            ValidationResults result = _userManagement.UpdateUserAndLock(userPersonProfile, originalUsername, confirmPwd,
                                      enhancedPasswordEnabled);

            if (result.IsValid)
            {
                var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int companyId = (identity != null ? identity.CompanyId : 0);
                AuditBL.LogAudit(UserAction.UpdateUser, companyId, userPersonProfile.WhoAmI.PersonsOffice.Id, userPersonProfile.WhoAmI.Id, 0, string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Same self-or-MaintainUsers check as UpdateUser. The user settings are saved by the same
        /// call, and a valid result writes two audit entries: UpdateUser and ModifyEntitySettings.
        /// </summary>
        public static ValidationResults UpdateUserAndSettings(UserPersonProfile userPersonProfile, string originalUsername, string confirmPwd, EntitySettings userSettings,
            bool enhancedPasswordEnabled)
        {
            //check to see if the user is authorized to update the user
            if (((EncoreIdentity)Thread.CurrentPrincipal.Identity).UserId != userPersonProfile.WhoAmI.Id && !SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in UpdateUserAndSettings. User " + user + " attempting to update user and settings for user with ID " + userPersonProfile.WhoAmI.Id + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            ValidationResults result = _userManagement.UpdateUserAndSettings(userPersonProfile, originalUsername, confirmPwd, userSettings,
                                      enhancedPasswordEnabled);

            if (result.IsValid)
            {
                var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int companyId = (identity != null ? identity.CompanyId : 0);
                AuditBL.LogAudit(UserAction.UpdateUser, companyId, userPersonProfile.WhoAmI.PersonsOffice.Id, userPersonProfile.WhoAmI.Id,0, string.Empty);
                AuditBL.LogAudit(UserAction.ModifyEntitySettings, companyId, userPersonProfile.WhoAmI.PersonsOffice.Id, userPersonProfile.WhoAmI.Id, 0, string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Creating users requires MaintainUsers; it calls CreateUserAndSettings rather than a
        /// plain create.
        /// </summary>
        public static ValidationResults CreateUser(UserPersonProfile userPersonProfile, string confirmPwd,
            bool enhancedPasswordEnabled)
        {
            //check to see if the user is authorized to create the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in CreateUser. User " + user + " attempting create a new user.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            ValidationResults result = _userManagement.CreateUserAndSettings(userPersonProfile, confirmPwd, enhancedPasswordEnabled);

            // The audit reads the profile's WhoAmI after creation, so it records whatever office
            // and person ids the profile holds once UserManagement returns.
            if (result.IsValid)
            {
                var identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int companyId = (identity != null ? identity.CompanyId : 0);
                AuditBL.LogAudit(UserAction.AddUser, companyId, userPersonProfile.WhoAmI.PersonsOffice.Id, userPersonProfile.WhoAmI.Id, 0, string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Reading priority items requires MyDay.Attention; the username argument selects whose
        /// items are returned.
        /// </summary>
        public static IList<PriorityItem> GetPriorityItemsByUser(string username, NotificationCategory notificationCategory, PatientSearchType patientGroup)
        {
            if (!SecurityFacade.IsAuthorized("MyDay.Attention"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetPriorityItemsByUser. User " + user + " attempting to get priority items.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _notificationsManager.GetPriorityItemsByUser(username, notificationCategory, patientGroup);
        }

        /// <summary>
        /// Requires MyDay.Attention.Edit. All items are marked in one call, then one audit entry is
        /// written per item. If marking throws, nothing is audited.
        /// </summary>
        public static void MarkPriorityItemsAsAcknowledged(IList<PriorityItem> priorityItems)
        {
            if (!SecurityFacade.IsAuthorized("MyDay.Attention.Edit"))
            {
                string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in MarkPriorityItemsAsAcknowledged. User " + user + " attempting to mark priority items as acknowledged.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _notificationsManager.MarkAsAcknowledged(priorityItems);
            foreach (PriorityItem item in priorityItems)
            {
                // Each entry carries the patient's company from patient data access, an office
                // looked up by patient id, the current user from UserManagement, and the patient
                // id. Every item must have a non-null Patient.
                AuditBL.LogAudit(UserAction.AcknowledgeNotificationsItems, GetCompanyIDByPatientID(item.Patient.PatientID), 
                    GetOfficeIDByPatientID(item.Patient.PatientID),UserManagement.GetCurrentUserId(), item.Patient.PatientID, string.Empty);
            }
        }

        /// <summary>
        /// Grid-view methods carry no permission check; the list is returned as an int-keyed
        /// dictionary of strings.
        /// </summary>
        public static IDictionary<int, string> GetAvailableUserGridViews(string gridName)
        {
            return _settingsDataAccess.GetGridViewList(gridName);
        }

        public static IDictionary<int, string> GetUserUserGridViews(string gridName, GridViewType type)
        {
            return _settingsDataAccess.GetGridViewList(gridName,GridViewType.UserView);
        }   

        /// <summary>
        /// GetGridView and GetGridSettings build a new GridManager per call, while the list and
        /// default lookups use _settingsDataAccess directly.
        /// </summary>
        public static GridView GetGridView(int gridViewID)
        {
            return new GridManager().GetGridView(gridViewID);
        }

        public static GridView GetDefaultGridView(string gridName)
        {
            return _settingsDataAccess.GetDefaultGridView(gridName);
        }   

        public static GridSettings GetGridSettings(string gridName)
        {
            return new GridManager().GetGridSettings(gridName);
        }

        /// <summary>
        /// Only a delete reported as successful is audited, with office 0 and the id in the detail
        /// text. Deleting view 42, for example, logs "GridViewID: 42".
        /// </summary>
        public static bool DeleteGridView(int gridViewID)
        {
            bool result = _settingsDataAccess.DeleteGridView(gridViewID);
            if (result)
            {
                AuditBL.LogAudit(UserAction.DeleteGridView, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId, 0, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).UserId, 0,"GridViewID: "+ gridViewID);
            }
          return result;
      }

        /// <summary>
        /// A returned id of 0 or less means nothing was saved, and no audit is written.
        /// </summary>
        public static int SaveGridView(GridView view)
      {
            int gridViewID = _settingsDataAccess.ModifyGridView(view);
            // The audit type follows the view's own GridViewID. A value of 0 or less logs
            // AddGridView, and a positive value logs EditGridView. For example, a view with
            // GridViewID 0 that saves and returns 15 logs AddGridView and returns 15.
            bool isModification = view.GridViewID > 0;

            if (gridViewID > 0 && !isModification)
            {
                AuditBL.LogAudit(UserAction.AddGridView, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId, 0, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).UserId, 0, view.GridViewName);
            }      
            else if (gridViewID > 0 && isModification) // if gridViewId <= 0, then no update happened
            {
                AuditBL.LogAudit(UserAction.EditGridView, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId, 0, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).UserId, 0, view.GridViewName);
            }
            return gridViewID;
      }

        /// <summary>
        /// Paged user search for one office, requiring MaintainUsers. The total count is returned
        /// through the results out parameter set by UserManagement. The same message text goes to
        /// both the log and the exception.
        /// </summary>
        public static List<UserSearchResult> GetUsersSearchResultsByOffice(int officeID, int page, int pageSize, GridView view, out int results)
      {
          if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainUsers"))
          {
              Type type = MethodBase.GetCurrentMethod().DeclaringType;
              string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
              string message = "Unauthorized access denied in GetUsersSearchResultsByOffice. User " + user + " attempting to get users by office.";
              Log.LogDebug(message, type);
              throw new SecurityException(message, type);
          }
          return _userManagement.GetUsersSearchResultsByOffice(officeID, page, pageSize, view, out results);
      }

        /// <summary>
        /// Moving users needs SystemSettings.FacilityInfo.MoveUsers rather than MaintainUsers; all
        /// listed user ids go to UserManagement in one call.
        /// </summary>
        public static bool UpdateUsersOffice(int newOfficeID, List<int> userIDs)
      {
          if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.MoveUsers"))
          {
              Type type = MethodBase.GetCurrentMethod().DeclaringType;
              string user = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
              string message = "Unauthorized access denied in UpdateUsersOffice. User " + user + " attempting to update office of the users.";
              Log.LogDebug(message, type);
              throw new SecurityException(message, type);
          }
          return _userManagement.UpdateUsersOffice(newOfficeID,userIDs);
      }

        // Private Methods (2) 

        private static int GetCompanyIDByPatientID(int patientID)
        {
            // Used only for priority-item audit entries.
            return _ipda.GetPatientCompanyId(patientID);
            
        }

        /// <summary>
        /// Passes the patient id to GetOfficeIdByPersonId, so the patient id is treated as a person
        /// id.
        /// </summary>
        private static int GetOfficeIDByPatientID(int patientID  )
        {
            return _officeManagement.GetOfficeIdByPersonId(patientID);
        }

        #endregion Methods 

    }
}
