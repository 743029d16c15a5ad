using System.Collections.Generic;
using Encore.DataContainers.Security;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of user credentials, account state and role permissions.
    /// </summary>
    public interface ISecurityDataAccess
    {
        /// <summary>The credential of a user; null when there is no such user.</summary>
        UserCredential GetUserCredential(string userName);

        /// <summary>The Encore user name mapped to a Windows account; null when none is.</summary>
        string GetUserNameByWindowsAccount(string windowsAccount);

        /// <summary>Counts one more failed sign-in of the user and returns the count.</summary>
        int IncrementFailedLogins(string userName);

        /// <summary>Locks (1) or unlocks (0) an account; either clears the failed sign-in count.</summary>
        void LockUserAccount(string userName, int locked);

        /// <summary>Stores a new password hash and restarts the expiry period.</summary>
        void SetPasswordHash(string userName, byte[] passwordHash);

        /// <summary>True when one of the roles holds the permission context.</summary>
        bool RolesHoldContext(IList<EncoreRoleType> roles, string context);
    }
}
