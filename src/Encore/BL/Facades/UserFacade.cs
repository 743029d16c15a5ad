using Encore.DAL.Interface;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DI;

namespace Encore.BL.Facades
{
    public class UserFacade
    {
        /// <summary>
        /// Resolved from the DI container per instance, and Factory creates a new instance on every
        /// call.
        /// </summary>
        private readonly IUserDataAccess _userDataAccess = (IUserDataAccess)DIContext.GetObject("UserDataAccess");

        public static UserFacade Factory()
        {
            return new UserFacade();
        }

        /// <summary>The user's id when the user is a clinician; 0 otherwise.</summary>
        public int GetClinicianIDByUser(string userName)
        {
            EncoreIdentity identity = _userDataAccess.GetIdentity(userName);
            // Returns 0 when the identity is missing or lacks the Clinician role. The && ensures
            // roles are fetched only for a known identity.
            return identity != null && _userDataAccess.GetUserRoles(userName).Contains(EncoreRoleType.Clinician) ? identity.UserId : 0;
        }

        /// <summary>The person of a user; null when there is none.</summary>
        public Person GetPersonByUserId(int userId)
        {
            return _userDataAccess.GetPersonByUserId(userId);
        }
    }
}
