using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Encore.BL.Facades;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Encore.DI;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Security
{
    /// <summary>
    /// The business rules of users: creating and changing them, their passwords, roles and preferences.
    /// </summary>
    public class UserManagement
    {
        #region Fields

        /// <summary>
        /// These sets leave out l, I, O, 0 and 1.
        /// </summary>
        private const string LowerCase = "abcdefghijkmnopqrstuvwxyz";
        private const string UpperCase = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Digits = "23456789";
        private const string Symbols = "!#$%&*+-=?@";

        /// <summary>6 to 50 word characters, digits, underscores and dots.</summary>
        private static readonly Regex _userNamePattern = new Regex(@"^[\w\d_.]{6,50}$");

        private readonly IUserDataAccess _userDataAccess = (IUserDataAccess)DIContext.GetObject("UserDataAccess");

        private static SecurityBase Security
        {
            get { return SecurityFactory.GetSecurityBaseInstance(); }
        }

        #endregion

        #region Passwords

        /// <summary>Checks the old password and the rules, then stores the new password.</summary>
        public ValidationResults ChangePassword(string userName, string oldPassword, string newPassword, string newPasswordConfirm, bool enhancedPasswordEnabled)
        {
            return Security.ChangePassword(userName, oldPassword, newPassword, newPasswordConfirm, enhancedPasswordEnabled);
        }

        /// <summary>Gives the user a new random password and returns it.</summary>
        /// <exception cref="ArgumentException">when there is no such user.</exception>
        public string ResetPassword(string userName)
        {
            // Checked first, so no hash is ever written for an unknown name.
            if (!_userDataAccess.UserExists(userName))
            {
                throw new ArgumentException("There is no user " + userName + ".", "userName");
            }
            string password = CreateRandomPassword();
            ((ISecurityDataAccess)DIContext.GetObject("SecurityDataAccess")).SetPasswordHash(userName, SecurityBase.HashPassword(password));
            // The plain password is returned only to the caller and is stored only as a hash.
            return password;
        }

        /// <summary>A random password that keeps the plain password rules: eight letters and digits, both present.</summary>
        public string CreateRandomPassword()
        {
            // Two sets: one letter, one digit and six more from all 57 characters (25 + 24 + 8).
            return RandomPassword(8, LowerCase + UpperCase, Digits);
        }

        /// <summary>A random password that keeps the enhanced rules: ten characters with upper and lower case, digits and symbols.</summary>
        public static string CreateEnhancedRandomPassword()
        {
            // Four sets: one of each, then six more from all 68 characters (25 + 24 + 8 + 11).
            return RandomPassword(10, LowerCase, UpperCase, Digits, Symbols);
        }

        /// <summary>One character of each set, the rest from all of them, shuffled.</summary>
        private static string RandomPassword(int length, params string[] characterSets)
        {
            string all = string.Concat(characterSets);
            // Taking one character from each set is what makes every class present. A length below
            // the number of sets still gives one character per set.
            List<char> characters = characterSets.Select(set => set[RandomNumberGenerator.GetInt32(set.Length)]).ToList();
            while (characters.Count < length)
            {
                characters.Add(all[RandomNumberGenerator.GetInt32(all.Length)]);
            }
            // Shuffles the characters with a random key for each one, so the guaranteed characters
            // do not always come first.
            return new string(characters.OrderBy(c => RandomNumberGenerator.GetInt32(int.MaxValue)).ToArray());
        }

        #endregion

        #region Users

        public static int GetCurrentUserId()
        {
            return Security.CurrentIdentity.UserId;
        }

        /// <summary>A user's profile; null when there is no such user.</summary>
        public UserPersonProfile GetUserByName(string userName)
        {
            EncoreIdentity identity = _userDataAccess.GetIdentity(userName);
            // One lookup by name and one by id, so a missing user costs a single call.
            return identity != null ? _userDataAccess.GetProfile(identity.UserId) : null;
        }

        /// <summary>A principal of the user with its roles; null when there is no such user.</summary>
        public EncorePrincipal GetEncorePrincipal(string userName)
        {
            EncoreIdentity identity = _userDataAccess.GetIdentity(userName);
            return identity != null ? new EncorePrincipal(identity, _userDataAccess.GetUserRoles(userName)) : null;
        }

        public IList<UserBrief> GetAllEncoreUsers()
        {
            return _userDataAccess.GetUserBriefs(Security.CurrentUserCompanyID, null, null, null, UserStatus.All);
        }

        public IList<UserPersonProfile> GetUsersByRole(EncoreRoleType roleType, OfficeTypes officeType, UserStatus uStatus)
        {
            return _userDataAccess.GetProfiles(Security.CurrentUserCompanyID, null, roleType, officeType, uStatus);
        }

        public IList<UserBrief> GetUserBriefsByOfficeAndRole(int officeID, EncoreRoleType roleType)
        {
            return _userDataAccess.GetUserBriefs(Security.CurrentUserCompanyID, officeID, roleType, null, UserStatus.All);
        }

        public List<UserSearchResult> GetUsersSearchResultsByOffice(int officeID, int page, int pageSize, GridView view, out int results)
        {
            return _userDataAccess.GetUsersSearchResultsByOffice(officeID, page, pageSize, view, out results);
        }

        /// <summary>The users of all companies whose field of the search option starts with the value.</summary>
        public IList<UserPersonProfile> SearchUsers(UserSearchOptions searchOptions, string searchValue)
        {
            return _userDataAccess.SearchUsers(searchOptions, searchValue);
        }

        public bool UpdateUsersOffice(int newOfficeID, List<int> userIDs)
        {
            return _userDataAccess.UpdateUsersOffice(newOfficeID, userIDs);
        }

        /// <summary>Stores a new user of the signed-in user's company when the profile keeps the rules; sets its id.</summary>
        public ValidationResults CreateUserAndSettings(UserPersonProfile userPersonProfile, string confirmPwd, bool enhancedPasswordEnabled)
        {
            ValidationResults results = ValidateProfile(userPersonProfile, null, confirmPwd, enhancedPasswordEnabled);
            if (results.IsValid)
            {
                // The password is stored only as a hash, and the new user always belongs to the
                // signed-in user's company.
                _userDataAccess.CreateUser(userPersonProfile, Security.CurrentUserCompanyID, SecurityBase.HashPassword(userPersonProfile.Password));
            }
            return results;
        }

        /// <summary>Stores the changes of a user when they keep the rules; a new password only when one is given.</summary>
        public ValidationResults UpdateUser(UserPersonProfile userPersonProfile, string originalUsername, string confirmPwd, bool enhancedPasswordEnabled)
        {
            return UpdateUserAndSettings(userPersonProfile, originalUsername, confirmPwd, null, enhancedPasswordEnabled);
        }

        public ValidationResults UpdateUserAndLock(UserPersonProfile userPersonProfile, string originalUsername, string confirmPwd, bool enhancedPasswordEnabled)
        {
            // Set on the caller's object before validation, so it stays set even when the update
            // fails.
            userPersonProfile.IsLocked = true;
            return UpdateUser(userPersonProfile, originalUsername, confirmPwd, enhancedPasswordEnabled);
        }

        /// <summary>Stores the changes of a user and its user-level settings when all keep the rules.</summary>
        public ValidationResults UpdateUserAndSettings(UserPersonProfile userPersonProfile, string originalUsername, string confirmPwd,
            EntitySettings userSettings, bool enhancedPasswordEnabled)
        {
            ValidationResults results = ValidateProfile(userPersonProfile, originalUsername, confirmPwd, enhancedPasswordEnabled);
            // Settings are validated together with the profile, so one set of results reports
            // both.
            results.AddAllResults(((IEntitySettingsValidator)DIContext.GetObject("EntitySettingsValidator")).Validate(userSettings));
            if (results.IsValid)
            {
                _userDataAccess.UpdateUser(originalUsername, userPersonProfile,
                    string.IsNullOrEmpty(userPersonProfile.Password) ? null : SecurityBase.HashPassword(userPersonProfile.Password));
                if (userSettings != null)
                {
                    foreach (EntitySetting setting in userSettings.Where(s => s.Level == EntityHierarchyLevel.User))
                    {
                        // Only user-level settings are bound to this user; settings of other
                        // levels are saved as given.
                        setting.EntityId = userPersonProfile.WhoAmI.Id;
                    }
                    AppConfigFacade.Factory().SaveEntitySettings(userSettings);
                }
            }
            return results;
        }

        /// <summary>
        /// The rules of a user: a well-formed user name no other user has, a password that keeps the rules
        /// (a new user always has one), an office of the signed-in user's company and at least one role.
        /// </summary>
        private ValidationResults ValidateProfile(UserPersonProfile profile, string originalUsername, string confirmPwd, bool enhancedPasswordEnabled)
        {
            ValidationResults results = new ValidationResults();
            if (profile.Username == null || !_userNamePattern.IsMatch(profile.Username))
            {
                results.AddResult(new ValidationResult("errUserNameInvalid", profile.Username, "errUserNameInvalid", null, null));
            }
            else if (!string.Equals(profile.Username, originalUsername, StringComparison.OrdinalIgnoreCase) && _userDataAccess.UserExists(profile.Username))
            {
                results.AddResult(new ValidationResult("errUserNameExists", profile.Username, "errUserNameExists", null, null));
            }
            // A new user, whose originalUsername is null, is always checked. An update is checked
            // only when it brings a password.
            if (originalUsername == null || !string.IsNullOrEmpty(profile.Password))
            {
                EncoreSecurity.AddPasswordRuleResults(results, profile.Username, profile.Password, confirmPwd, enhancedPasswordEnabled);
            }
            // WhoAmI and its office must be set, or this throws before validation ends.
            OfficeDetail office = ((IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess")).GetOfficeDetail(profile.WhoAmI.PersonsOffice.Id);
            // A missing office and an office of another company give the same error.
            if (office == null || office.CompanyId != Security.CurrentUserCompanyID)
            {
                results.AddResult(new ValidationResult("errOfficeRequired", profile, "errOfficeRequired", null, null));
            }
            if (profile.Roles == null || profile.Roles.Count == 0)
            {
                results.AddResult(new ValidationResult("errRoleRequired", profile, "errRoleRequired", null, null));
            }
            return results;
        }

        #endregion

        #region Roles

        public IList<string> GetRoles()
        {
            return _userDataAccess.GetRoleNames();
        }

        public IList<EncoreRoleType> GetUserRolesAsTypes(string userName)
        {
            return _userDataAccess.GetUserRoles(userName);
        }

        /// <summary>The roles a creator's role may hand out.</summary>
        public IList<EncoreRoleType> GetAllRolesAllowedToBeAssigned(EncoreRoleType creator)
        {
            return _userDataAccess.GetAssignableRoles(creator, null);
        }

        /// <summary>The roles a creator's role may hand out in an office type.</summary>
        public IList<EncoreRoleType> GetAllRolesAllowedToBeAssigned(EncoreRoleType creator, OfficeTypes officeType)
        {
            return _userDataAccess.GetAssignableRoles(creator, officeType);
        }

        /// <summary>The roles users of an office type may hold.</summary>
        public IList<EncoreRoleType> GetAllRoles(OfficeTypes officeType)
        {
            return _userDataAccess.GetAssignableRoles(null, officeType);
        }

        #endregion

        #region Preferences

        public bool SaveUserPreference(int prefKey, object prefValue)
        {
            return SaveUserPreference(GetCurrentUserId(), prefKey, prefValue);
        }

        public bool SaveUserPreference(int userID, int prefKey, object prefValue)
        {
            return _userDataAccess.SaveUserPreference(userID, prefKey, prefValue);
        }

        /// <summary>The preferences of the signed-in user, by key.</summary>
        public IDictionary<int, object> GetUserPreferences()
        {
            return GetUserPreferences(GetCurrentUserId());
        }

        public IDictionary<int, object> GetUserPreferences(int userID)
        {
            return _userDataAccess.GetUserPreferences(userID);
        }

        /// <summary>A preference of the signed-in user; null when it is not set.</summary>
        public object GetUserPreferenceValue(int preferenceKey)
        {
            return GetUserPreferenceValue(preferenceKey, null);
        }

        /// <summary>A preference of the signed-in user; the default when it is not set.</summary>
        public object GetUserPreferenceValue(int preferenceKey, object defaultValue)
        {
            object value;
            // Every call loads all of the user's preferences again.
            return GetUserPreferences().TryGetValue(preferenceKey, out value) ? value : defaultValue;
        }

        #endregion
    }
}
