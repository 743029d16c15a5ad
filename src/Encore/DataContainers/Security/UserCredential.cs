using System;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// What sign-in checks of a user account: its password hash and its state.
    /// </summary>
    public class UserCredential
    {
        public string UserName { get; set; }

        /// <summary>The password's hash as it is stored (SecurityBase.SaltPasswordHash).</summary>
        public byte[] PasswordHash { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Sign-in reports an inactive account before a locked one, and refuses either before the
        /// password is checked.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>When the password was last set (UTC).</summary>
        public DateTime PasswordChanged { get; set; }
    }
}
