/*
 * Wraps a signed-in EncoreIdentity with its list of roles for the IPrincipal contract, so role
 * checks by name are answered against EncoreRoleType values.
 */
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

        public EncorePrincipal(EncoreIdentity identity, IList<EncoreRoleType> roles)
        {
            EncoreIdentity = identity;
            Roles = roles;
        }

        #endregion

        #region Properties

        public EncoreIdentity EncoreIdentity { get; private set; }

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
            // A name that is not an EncoreRoleType member gives false; the match is
            // case-sensitive, and numeric strings parse too, so "2" counts as Clinician.
            return Enum.TryParse(role, out roleType) && Roles.Contains(roleType);
        }

        #endregion
    }
}
