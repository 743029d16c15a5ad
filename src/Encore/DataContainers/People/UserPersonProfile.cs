using System.Collections.Generic;
using Encore.DataContainers.Security;

namespace Encore.DataContainers.People
{
    /// <summary>
    /// A user with the person behind it, its office and roles, as the user screens edit it.
    /// </summary>
    public class UserPersonProfile
    {
        public string Username { get; set; }

        /// <summary>A new password to set; null or empty keeps the stored one. Never read back.</summary>
        public string Password { get; set; }

        /// <summary>The person; its Id is the user's id.</summary>
        public Person WhoAmI { get; set; } = new Person();

        public IList<EncoreRoleType> Roles { get; set; } = new List<EncoreRoleType>();
        public bool IsActive { get; set; } = true;
        public bool IsLocked { get; set; }

        /// <summary>Profiles are equal when their user names are, case aside.</summary>
        public override bool Equals(object obj)
        {
            UserPersonProfile other = obj as UserPersonProfile;
            return other != null && string.Equals(Username, other.Username, System.StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Username == null ? 0 : Username.ToUpperInvariant().GetHashCode();
        }
    }
}
