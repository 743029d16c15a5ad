using System.Collections.Generic;
using Encore.DataContainers.Security;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of Encore users.
    /// </summary>
    public interface IUserDataAccess
    {
        /// <summary>The identity of a user with company, office, types and country; null when there is no such user.</summary>
        EncoreIdentity GetIdentity(string userName);

        /// <summary>The roles a user holds.</summary>
        IList<EncoreRoleType> GetUserRoles(string userName);
    }
}
