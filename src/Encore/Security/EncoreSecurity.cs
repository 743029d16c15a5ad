/*
 * Implements sign-in, authorisation and account upkeep against the security, user and
 * configuration stores taken from the DI context. Both Authenticate overloads first run
 * CheckAccount on the stored credential. On success, SignIn loads the identity and roles and sets
 * the thread's principal, which SecurityBase reads back as the current user. Password sign-in also
 * counts failures and locks the account at a configured limit, and a password change stores
 * nothing unless every rule passes.
 */
using System;
using System.Linq;
using System.Threading;
using Encore.DAL.Interface;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Exception;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.Security
{
    /// <summary>
    /// Encore's security on its own database: users, hashed passwords, roles and their permission contexts.
    /// </summary>
    public class EncoreSecurity : SecurityBase
    {
        #region Fields

        /// <summary>
        /// AddPasswordRuleResults uses 8 when enhanced rules apply, else 6, and a password exactly
        /// at the minimum passes.
        /// </summary>
        private const int PlainPasswordMinimumLength = 6;
        private const int EnhancedPasswordMinimumLength = 8;

        /// <summary>
        /// Resolved once when the object is built; a registration of the wrong type makes the cast
        /// throw here.
        /// </summary>
        private readonly ISecurityDataAccess _securityDataAccess = (ISecurityDataAccess)DIContext.GetObject("SecurityDataAccess");
        private readonly IUserDataAccess _userDataAccess = (IUserDataAccess)DIContext.GetObject("UserDataAccess");
        private readonly IAppConfigDataAccess _appConfigDataAccess = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");

        #endregion

        #region Authentication

        public override bool IsWindowsAuthentication()
        {
            // Any value other than "true" in some letter case, a missing setting included, means
            // Windows authentication is off.
            return string.Equals(_appConfigDataAccess.GetSystemSetting("WindowsAuthentication"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Signs in the Encore user mapped to the current OS account, which stands in for the Windows identity.
        /// </summary>
        /// <exception cref="SecurityException">when Windows authentication is not enabled.</exception>
        public override AuthenticationResult Authenticate()
        {
            if (!IsWindowsAuthentication())
            {
                throw new SecurityException("Windows authentication is not enabled.", typeof(EncoreSecurity));
            }
            // A Windows account with no mapped user yields a null name, so no credential is read
            // and CheckAccount reports NotFound.
            string userName = _securityDataAccess.GetUserNameByWindowsAccount(Environment.UserName);
            UserCredential credential = userName != null ? _securityDataAccess.GetUserCredential(userName) : null;
            AuthenticationResult result = CheckAccount(credential);
            if (result == AuthenticationResult.Successful)
            {
                SignIn(credential.UserName, "Windows");
            }
            return result;
        }

        public override AuthenticationResult Authenticate(string userName, byte[] hashedPassword)
        {
            // The account checks run before the password check, so a locked or inactive account
            // reports that state and its failed count does not grow.
            UserCredential credential = _securityDataAccess.GetUserCredential(userName);
            AuthenticationResult result = CheckAccount(credential);
            if (result != AuthenticationResult.Successful)
            {
                return result;
            }
            if (!IsStoredPasswordHash(credential.PasswordHash, hashedPassword))
            {
                // Example: with MaxFailedLogins 3, the third wrong password returns 3, 3 >= 3
                // locks the account, and later attempts get AccountLocked from CheckAccount.
                // int.Parse throws on a missing or non-numeric setting.
                int failedLogins = _securityDataAccess.IncrementFailedLogins(credential.UserName);
                if (failedLogins >= int.Parse(_appConfigDataAccess.GetSystemSetting("MaxFailedLogins")))
                {
                    _securityDataAccess.LockUserAccount(credential.UserName, 1);
                }
                return AuthenticationResult.InvalidPassword;
            }
            // a successful sign-in clears the failed sign-in count
            _securityDataAccess.LockUserAccount(credential.UserName, 0);
            SignIn(credential.UserName, "Encore");
            return AuthenticationResult.Successful;
        }

        /// <summary>
        /// The order decides the answer when several states hold: an inactive account that is also
        /// locked reports AccountInactive.
        /// </summary>
        private static AuthenticationResult CheckAccount(UserCredential credential)
        {
            if (credential == null)
            {
                return AuthenticationResult.NotFound;
            }
            if (!credential.IsActive)
            {
                return AuthenticationResult.AccountInactive;
            }
            return credential.IsLocked ? AuthenticationResult.AccountLocked : AuthenticationResult.Successful;
        }

        private void SignIn(string userName, string authenticationType)
        {
            // Setting Thread.CurrentPrincipal is what lets CurrentPrincipal, CurrentIdentity and
            // the one-argument IsAuthorized see this user on the current thread.
            EncoreIdentity identity = _userDataAccess.GetIdentity(userName);
            identity.AuthenticationType = authenticationType;
            Thread.CurrentPrincipal = new EncorePrincipal(identity, _userDataAccess.GetUserRoles(userName));
        }

        #endregion

        #region Authorization

        public override bool IsAuthorized(string context, EncorePrincipal principal)
        {
            // A null principal or one without roles is refused without asking the store; otherwise
            // RolesHoldContext decides for the role list.
            return principal != null && principal.Roles.Count > 0 && _securityDataAccess.RolesHoldContext(principal.Roles, context);
        }

        #endregion

        #region Accounts

        public override ValidationResults ChangePassword(string userName, string oldPassword,
            string newPassword, string newPasswordConfirm, bool enhancedPassword)
        {
            ValidationResults results = new ValidationResults();
            UserCredential credential = _securityDataAccess.GetUserCredential(userName);
            // An unknown user gets the same result as a wrong old password, and the new-password
            // rules are still checked so every broken rule comes back together.
            if (credential == null || !IsStoredPasswordHash(credential.PasswordHash, HashPassword(oldPassword)))
            {
                AddResult(results, "errOldPasswordInvalid", userName);
            }
            AddPasswordRuleResults(results, userName, newPassword, newPasswordConfirm, enhancedPassword);

            if (results.IsValid)
            {
                // Only reached when no rule was broken, so credential is not null. The stored
                // 32-byte SHA-256 hash is one IsStoredPasswordHash compares directly, without
                // salt.
                _securityDataAccess.SetPasswordHash(credential.UserName, HashPassword(newPassword));
            }
            return results;
        }

        /// <summary>
        /// Adds a result for each rule a new password breaks: its confirmation, its length, not the user name, and
        /// letters and digits (plain) or upper and lower case, digits and symbols (enhanced).
        /// </summary>
        internal static void AddPasswordRuleResults(ValidationResults results, string userName, string newPassword,
            string newPasswordConfirm, bool enhancedPassword)
        {
            // Null and empty count as equal, so a null password with an empty confirmation is no
            // mismatch, though it still fails the length rule.
            if ((newPassword ?? string.Empty) != (newPasswordConfirm ?? string.Empty))
            {
                AddResult(results, "errPasswordConfirmMismatch", userName);
            }
            newPassword = newPassword ?? string.Empty;
            if (newPassword.Length < (enhancedPassword ? EnhancedPasswordMinimumLength : PlainPasswordMinimumLength))
            {
                AddResult(results, "errPasswordTooShort", userName);
            }
            if (string.Equals(newPassword, userName, StringComparison.OrdinalIgnoreCase))
            {
                AddResult(results, "errPasswordSameAsUserName", userName);
            }
            // Each rule adds its own result. For example, enhanced "abcdefgh" meets the length of
            // 8 but gets the upper-case, digit and symbol results.
            if (enhancedPassword)
            {
                if (!newPassword.Any(char.IsUpper))
                {
                    AddResult(results, "errPasswordNeedsUpperCase", userName);
                }
                if (!newPassword.Any(char.IsLower))
                {
                    AddResult(results, "errPasswordNeedsLowerCase", userName);
                }
                if (!newPassword.Any(char.IsDigit))
                {
                    AddResult(results, "errPasswordNeedsDigit", userName);
                }
                // Any character that is not a letter or digit counts as a symbol, spaces and
                // punctuation included.
                if (newPassword.All(char.IsLetterOrDigit))
                {
                    AddResult(results, "errPasswordNeedsSymbol", userName);
                }
            }
            else if (!newPassword.Any(char.IsLetter) || !newPassword.Any(char.IsDigit))
            {
                // Plain example: "abc123" passes, while "abcdef" gets this single result.
                AddResult(results, "errPasswordNeedsLetterAndDigit", userName);
            }
        }

        private static void AddResult(ValidationResults results, string key, string userName)
        {
            results.AddResult(new ValidationResult(key, userName, key, null, null));
        }

        public override void LockUserAccount(string userName)
        {
            _securityDataAccess.LockUserAccount(userName, 1);
        }

        public override void UnlockUserAccount(string userName)
        {
            _securityDataAccess.LockUserAccount(userName, 0);
        }

        public override bool IsUserAccountLocked(string userName)
        {
            UserCredential credential = _securityDataAccess.GetUserCredential(userName);
            // An unknown user counts as neither locked here nor inactive below.
            return credential != null && credential.IsLocked;
        }

        public override bool IsUserAccountInactive(string userName)
        {
            UserCredential credential = _securityDataAccess.GetUserCredential(userName);
            return credential != null && !credential.IsActive;
        }

        public override int GetDaysUntilPasswordExpires(string userName)
        {
            UserCredential credential = _securityDataAccess.GetUserCredential(userName);
            if (credential == null)
            {
                return 0;
            }
            int expirationDays = int.Parse(_appConfigDataAccess.GetSystemSetting("PasswordExpirationDays"));
            // Elapsed days are truncated to whole days: with 90 expiration days and a change 30.7
            // days ago, the result is 90 - 30 = 60. It turns negative once the password is past
            // due.
            return expirationDays - (int)(DateTime.UtcNow - credential.PasswordChanged).TotalDays;
        }

        #endregion
    }
}
