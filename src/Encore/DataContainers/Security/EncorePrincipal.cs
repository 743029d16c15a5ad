using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// The signed-in Encore user with the roles the user holds.
    /// </summary>
    public class EncorePrincipal : IPrincipal
    {
        #region Constructors

        /// <summary>
        /// Creates the principal of an identity and its roles.
        /// </summary>
        public EncorePrincipal(EncoreIdentity identity, IList<EncoreRoleType> roles)
        {
            EncoreIdentity = identity;
            Roles = roles;
        }

        #endregion

        #region Properties

        /// <summary>The user's identity.</summary>
        public EncoreIdentity EncoreIdentity { get; private set; }

        /// <summary>The user's roles.</summary>
        public IList<EncoreRoleType> Roles { get; private set; }

        public IIdentity Identity
        {
            get { return EncoreIdentity; }
        }

        #endregion

        #region Methods

        public bool IsInRole(string role)
        {
            EncoreRoleType roleType;
            return Enum.TryParse(role, out roleType) && Roles.Contains(roleType);
        }

        #endregion
    }
}
