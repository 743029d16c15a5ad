/*
 * Reads and updates user accounts for sign-in. It fetches credentials by user name or Windows
 * account, keeps a failed-login counter that each increment returns, sets the lock flag, and
 * stores password hashes after salting them through SecurityBase. It also answers permission
 * checks by asking RoleContext whether any of the given roles holds a context. Each method opens
 * and disposes its own connection.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers.Security;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of user credentials, account state and role permissions.
    /// </summary>
    public class SecurityDataAccess : ISecurityDataAccess
    {
        /// <summary>
        /// Returns null when no user has this name.
        /// </summary>
        public UserCredential GetUserCredential(string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QuerySingleOrDefault<UserCredential>(
                    "SELECT UserName, PasswordHash, IsActive, IsLocked, PasswordChanged FROM Users WHERE UserName = @userName",
                    new { userName });
            }
        }

        /// <summary>
        /// If several users share the Windows account, the first row returned is used; if none
        /// does, the result is null.
        /// </summary>
        public string GetUserNameByWindowsAccount(string windowsAccount)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QueryFirstOrDefault<string>(
                    "SELECT UserName FROM Users WHERE WindowsAccount = @windowsAccount", new { windowsAccount });
            }
        }

        /// <summary>
        /// RETURNING gives the counter's value after the increment, for example 3 on the third
        /// failure in a row.
        /// </summary>
        public int IncrementFailedLogins(string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<int>(
                    "UPDATE Users SET FailedLogins = FailedLogins + 1 WHERE UserName = @userName RETURNING FailedLogins",
                    new { userName });
            }
        }

        /// <summary>
        /// Writes the given value to IsLocked and resets FailedLogins either way, so unlocking also
        /// starts the failure count over.
        /// </summary>
        public void LockUserAccount(string userName, int locked)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Users SET IsLocked = @locked, FailedLogins = 0 WHERE UserName = @userName",
                    new { userName, locked });
            }
        }

        public void SetPasswordHash(string userName, byte[] passwordHash)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The stored value is SaltPasswordHash of the argument, not the argument itself;
                // the same update stamps PasswordChanged and clears failed logins.
                connection.Execute(
                    "UPDATE Users SET PasswordHash = @passwordHash, PasswordChanged = datetime('now'), FailedLogins = 0 WHERE UserName = @userName",
                    new { userName, passwordHash = SecurityBase.SaltPasswordHash(passwordHash) });
            }
        }

        /// <summary>
        /// True when at least one of the roles has a RoleContext row for the context. Roles are
        /// passed as their int values for Dapper's list expansion, so an empty list matches nothing
        /// and returns false.
        /// </summary>
        public bool RolesHoldContext(IList<EncoreRoleType> roles, string context)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<bool>(
                    "SELECT EXISTS (SELECT 1 FROM RoleContext WHERE RoleId IN @roleIds AND Context = @context)",
                    new { roleIds = roles.Select(r => (int)r).ToArray(), context });
            }
        }
    }
}
