using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of Encore users, their roles and preferences, the physicians they may see and their patient groups.
    /// </summary>
    public interface IUserDataAccess
    {
        #region Users

        /// <summary>The identity of a user with company, office, types and country; null when there is no such user.</summary>
        EncoreIdentity GetIdentity(string userName);

        /// <summary>
        /// Roles by user name. ISecurityDataAccess.RolesHoldContext checks a permission against
        /// such a list.
        /// </summary>
        IList<EncoreRoleType> GetUserRoles(string userName);

        /// <summary>
        /// Lets a user name be tested before CreateUser.
        /// </summary>
        bool UserExists(string userName);

        /// <summary>A user's profile; null when there is none.</summary>
        UserPersonProfile GetProfile(int userId);

        /// <summary>The person of a user; null when there is none.</summary>
        Person GetPersonByUserId(int userId);

        /// <summary>The users of a company, narrowed by office, role, office type and state (null: any).</summary>
        IList<UserBrief> GetUserBriefs(int companyId, int? officeId, EncoreRoleType? role, OfficeTypes? officeType, UserStatus status);

        /// <summary>The profiles of the users GetUserBriefs finds.</summary>
        IList<UserPersonProfile> GetProfiles(int companyId, int? officeId, EncoreRoleType? role, OfficeTypes? officeType, UserStatus status);

        /// <summary>The names of the signed-in user's company's users in the state asked for.</summary>
        IList<string> GetUsersByStatus(UserStatus status);

        /// <summary>One page (1 = first) of an office's users sorted as the view says, with the count of all.</summary>
        List<UserSearchResult> GetUsersSearchResultsByOffice(int officeID, int page, int pageSize, GridView view, out int results);

        /// <summary>Stores a new user of the company with its person and roles; sets the person's id.</summary>
        void CreateUser(UserPersonProfile profile, int companyId, byte[] passwordHash);

        /// <summary>Stores the changes of a user, its person and roles; a null hash keeps the password. False when there is no such user.</summary>
        bool UpdateUser(string originalUserName, UserPersonProfile profile, byte[] passwordHash);

        /// <summary>Moves users to another office; false when one of them was not moved.</summary>
        bool UpdateUsersOffice(int newOfficeID, List<int> userIDs);

        /// <summary>
        /// By user name; CreateUser is where a user is given its company.
        /// </summary>
        int GetCompanyIDByUsername(string username);

        /// <summary>The users of all companies whose field of the search option starts with the value.</summary>
        IList<UserPersonProfile> SearchUsers(UserSearchOptions searchOptions, string searchValue);

        /// <summary>True when patients are assigned to the user as their clinician.</summary>
        bool HasAssignedPatients(string username);

        #endregion

        #region Roles and preferences

        IList<string> GetRoleNames();

        /// <summary>The roles a creator's role may hand out (null: any creator) in an office type (null: any).</summary>
        IList<EncoreRoleType> GetAssignableRoles(EncoreRoleType? creator, OfficeTypes? officeType);

        /// <summary>
        /// Keys are preference numbers and values are untyped objects, so callers cast each value
        /// to the type its key holds.
        /// </summary>
        IDictionary<int, object> GetUserPreferences(int userId);

        /// <summary>
        /// Reports its outcome as a bool, as UpdateUser and the physician-profile calls do.
        /// </summary>
        bool SaveUserPreference(int userId, int preferenceKey, object value);

        #endregion

        #region Physicians

        /// <summary>
        /// Same signature as IAppConfigDataAccess.GetPhysician, which gives null for a missing
        /// physician.
        /// </summary>
        Physician GetPhysician(int physicianId);

        /// <summary>
        /// Takes a company id, whereas GetPhysiciansByFilter uses the signed-in user's company.
        /// </summary>
        IList<Physician> GetPhysicians(int companyId);

        /// <summary>The signed-in user's company's physicians whose field starts with the text.</summary>
        IList<Physician> GetPhysiciansByFilter(PhysicianSearchType searchType, string searchText);

        /// <summary>Makes a physician user (and list physician) of the profile; false when the user name is taken.</summary>
        bool CreatePhysicianFromProfile(UserPersonProfile profile);

        /// <summary>Stores the changes of a physician user; false when there is no such user.</summary>
        bool UpdatePhysicianFromProfile(string oldUserName, UserPersonProfile profile);

        /// <summary>
        /// The invitation is found again later by its guid (GetPhysicianInvitation).
        /// </summary>
        void InsertPhysicianInvitation(PhysicianInvitation physicianInvitation);

        /// <summary>
        /// Looked up by guid alone, with no user or company.
        /// </summary>
        PhysicianInvitation GetPhysicianInvitation(Guid invitationGuid);

        /// <summary>
        /// Takes the whole invitation, in the same type GetPhysicianInvitation returns.
        /// </summary>
        void ConfirmPhysicianInvitation(PhysicianInvitation physicianInvitation);

        /// <summary>
        /// The physicians a user may see; AuthorizePhysician adds and removes them one at a time.
        /// </summary>
        IList<Physician> GetAuthorizedPhysicians(string username);

        /// <summary>Lets a user see a physician, or no longer.</summary>
        void AuthorizePhysician(string username, int physicianId, bool authorize);

        #endregion

        #region Patient groups

        /// <summary>
        /// All of the company's groups; a user's own groups are a subset of these.
        /// </summary>
        IList<PatientGroup> GetPatientGroupsByCompany(int companyId);

        /// <summary>
        /// The subset that UpdatePatientGroupAssignedToUser replaces as a whole.
        /// </summary>
        IList<PatientGroup> GetPatientGroupsAssignedToUser(int companyId, int userId);

        /// <summary>Makes the groups the user's patient groups; false when one is not a group of the company.</summary>
        bool UpdatePatientGroupAssignedToUser(int companyId, int userId, IList<int> groupIDs);

        #endregion
    }
}
