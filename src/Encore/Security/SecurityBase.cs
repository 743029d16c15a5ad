using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Encore.DataContainers.Security;
using Encore.Exception;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.Security
{
    /// <summary>
    /// Signs users in and out and answers who is signed in and what they may do.
    /// </summary>
    public abstract class SecurityBase
    {
        #region Current user

        /// <summary>The signed-in principal; null when nobody is signed in.</summary>
        public EncorePrincipal CurrentPrincipal
        {
            // Null also when the thread's principal is not an EncorePrincipal, as after LogOff.
            get { return Thread.CurrentPrincipal as EncorePrincipal; }
        }

        /// <summary>The signed-in identity; null when nobody is signed in.</summary>
        public EncoreIdentity CurrentIdentity
        {
            get { return CurrentPrincipal != null ? CurrentPrincipal.EncoreIdentity : null; }
        }

        public int CurrentUserCompanyID
        {
            get
            {
                if (CurrentIdentity == null)
                {
                    throw new SecurityException("No user is signed in.", typeof(SecurityBase));
                }
                return CurrentIdentity.CompanyId;
            }
        }

        #endregion

        #region Authentication

        public abstract bool IsWindowsAuthentication();

        /// <summary>Signs in the Encore user mapped to the current Windows account.</summary>
        public abstract AuthenticationResult Authenticate();

        /// <summary>Signs a user in by name and the SHA-256 hash of the password.</summary>
        public abstract AuthenticationResult Authenticate(string userName, byte[] hashedPassword);

        public AuthenticationResult Authenticate(string userName, string password)
        {
            // The plain password is hashed here, so implementations only ever compare hashes.
            return Authenticate(userName, HashPassword(password));
        }

        public void LogOff()
        {
            // An empty GenericPrincipal is not an EncorePrincipal, so CurrentPrincipal reads null
            // afterwards.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);
        }

        /// <summary>The SHA-256 hash of a password's UTF-8 bytes, as a sign-in hands it over.</summary>
        public static byte[] HashPassword(string password)
        {
            // A null password hashes like an empty one; the result is always 32 bytes.
            return SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty));
        }

        /// <summary>
        /// A password hash as it is stored: a salt (random unless given) of 16 bytes and the 32-byte PBKDF2
        /// (HMAC-SHA-256, 600,000 rounds) of the hash under it.
        /// </summary>
        public static byte[] SaltPasswordHash(byte[] passwordHash, byte[] salt = null)
        {
            // The same hash and salt always give the same bytes, which IsStoredPasswordHash relies
            // on.
            salt = salt ?? RandomNumberGenerator.GetBytes(16);
            // The stored value is 48 bytes: the 16-byte salt, then 32 derived bytes. A null hash
            // is treated as empty.
            return salt.Concat(Rfc2898DeriveBytes.Pbkdf2(passwordHash ?? new byte[0], salt, 600000, HashAlgorithmName.SHA256, 32)).ToArray();
        }

        /// <summary>True when the password hash matches the stored one; a stored hash of 32 bytes has no salt.</summary>
        public static bool IsStoredPasswordHash(byte[] stored, byte[] passwordHash)
        {
            // A 32-byte stored value is a bare SHA-256 hash and is compared directly; otherwise
            // its first 16 bytes are the salt to derive again. FixedTimeEquals gives false for
            // unequal lengths; stored may not be null.
            return CryptographicOperations.FixedTimeEquals(stored,
                stored.Length == 32 ? passwordHash ?? new byte[0] : SaltPasswordHash(passwordHash, stored.Take(16).ToArray()));
        }

        #endregion

        #region Authorization

        /// <summary>True when a role of the signed-in user holds the context.</summary>
        public bool IsAuthorized(string context)
        {
            // Passes null when nobody is signed in; the implementation decides what that yields.
            return IsAuthorized(context, CurrentPrincipal);
        }

        /// <summary>True when a role of the principal holds the context.</summary>
        public abstract bool IsAuthorized(string context, EncorePrincipal principal);

        #endregion

        #region Accounts

        /// <summary>Checks and stores a new password; the broken rules come back, keyed.</summary>
        public abstract ValidationResults ChangePassword(string userName, string oldPassword,
            string newPassword, string newPasswordConfirm, bool enhancedPassword);

        public abstract void LockUserAccount(string userName);

        /// <summary>Unlocks an account and clears its failed sign-ins.</summary>
        public abstract void UnlockUserAccount(string userName);

        public abstract bool IsUserAccountLocked(string userName);

        public abstract bool IsUserAccountInactive(string userName);

        public abstract int GetDaysUntilPasswordExpires(string userName);

        #endregion
    }
}
