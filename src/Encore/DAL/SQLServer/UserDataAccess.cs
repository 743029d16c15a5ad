/*
 * Reads and writes users, their roles and preferences, the physicians they may see and their
 * patient groups in an SQLite database through Dapper, opening a new connection from
 * EncoreDatabase.Open in every public call. The profile queries share one base SELECT of users
 * joined to person and office, which each caller extends with its own WHERE text and parameters.
 * QueryProfiles then loads each profile's roles with a second query per user. CreateUser and
 * UpdateUser both finish by rewriting the role rows through SetRoles, once the user's id is known.
 * GetUsersByStatus, physician search and physician creation take the company from the security
 * layer's current identity instead of an argument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DAL.Interface.ProductSupport;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of Encore users, their roles and preferences, the physicians they may see and their patient groups.
    /// A user's id is the id of its person.
    /// </summary>
    public class UserDataAccess : IUserDataAccess, IProductSupportUserDataAccess
    {
        #region Fields

        /// <summary>
        /// The columns match UserBrief and the dynamic rows QueryProfiles maps. Both joins are LEFT
        /// joins, so a user with no matching person or office row still comes back, with FirstName,
        /// LastName or OfficeName null.
        /// </summary>
        private const string UserSelect =
            @"SELECT u.UserId, u.UserName, u.IsActive, u.IsLocked, u.OfficeId, u.CompanyId, p.FirstName, p.LastName, o.Name AS OfficeName
              FROM Users u LEFT JOIN Person p ON p.PersonId = u.UserId LEFT JOIN Office o ON o.OfficeId = u.OfficeId";

        private const string UserFilter =
            @" WHERE u.CompanyId = @companyId AND (@officeId IS NULL OR u.OfficeId = @officeId)
                 AND (@roleId IS NULL OR EXISTS (SELECT 1 FROM UserRole r WHERE r.UserId = u.UserId AND r.RoleId = @roleId))
                 AND (@officeType IS NULL OR o.OfficeType = @officeType) AND (@active IS NULL OR u.IsActive = @active)";

        /// <summary>
        /// Appended after an existing WHERE clause; it keeps only users that have a UserRole row
        /// with role id 1.
        /// </summary>
        private const string AdminFilter = " AND EXISTS (SELECT 1 FROM UserRole r WHERE r.UserId = u.UserId AND r.RoleId = 1)";

        /// <summary>
        /// The only sort names GetUsersSearchResultsByOffice accepts from a GridView; they are
        /// output names of UserSelect, and the outer query of that method orders by them.
        /// </summary>
        private static readonly string[] _sortColumns = { "UserName", "FirstName", "LastName", "OfficeName" };

        /// <summary>
        /// Read through SecurityFactory on every access rather than kept in a field.
        /// </summary>
        private static EncoreIdentity Identity
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentIdentity; }
        }

        #endregion

        #region Users

        /// <summary>
        /// Returns null when no user has the name; the inner join on Company also drops a user
        /// whose company row is missing. Columns are aliased to EncoreIdentity property names so
        /// Dapper can map them.
        /// </summary>
        public EncoreIdentity GetIdentity(string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QuerySingleOrDefault<EncoreIdentity>(
                    @"SELECT u.UserName AS Name, u.UserId, u.CompanyId, u.OfficeId, o.OfficeType,
                             c.CompanyType, c.Country AS CompanyCountry, c.Country AS OfficeCountry
                      FROM Users u
                      JOIN Company c ON c.CompanyId = u.CompanyId
                      LEFT JOIN Office o ON o.OfficeId = u.OfficeId
                      WHERE u.UserName = @userName",
                    new { userName });
            }
        }

        /// <summary>
        /// Role ids come back in ascending order and are cast straight to EncoreRoleType, so an id
        /// with no enum member becomes an unnamed value. An unknown user name gives an empty list.
        /// </summary>
        public IList<EncoreRoleType> GetUserRoles(string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<int>(
                    "SELECT ur.RoleId FROM UserRole ur JOIN Users u ON u.UserId = ur.UserId WHERE u.UserName = @userName ORDER BY ur.RoleId",
                    new { userName }).Select(id => (EncoreRoleType)id).ToList();
            }
        }

        public bool UserExists(string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // SQLite's EXISTS yields 0 or 1, which ExecuteScalar<bool> converts.
                return connection.ExecuteScalar<bool>("SELECT EXISTS (SELECT 1 FROM Users WHERE UserName = @userName)", new { userName });
            }
        }

        public UserPersonProfile GetProfile(int userId)
        {
            // SingleOrDefault gives null when no user has the id.
            return QueryProfiles(" WHERE u.UserId = @userId", new { userId }).SingleOrDefault();
        }

        public Person GetPersonByUserId(int userId)
        {
            UserPersonProfile profile = GetProfile(userId);
            // The person part of the profile, or null for an unknown user.
            return profile != null ? profile.WhoAmI : null;
        }

        public IList<UserBrief> GetUserBriefs(int companyId, int? officeId, EncoreRoleType? role, OfficeTypes? officeType, UserStatus status)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The same filters as GetProfiles, but mapped straight to UserBrief, without the
                // per-user role queries.
                return connection.Query<UserBrief>(UserSelect + UserFilter + " ORDER BY u.UserName",
                    FilterParameters(companyId, officeId, role, officeType, status)).ToList();
            }
        }

        public IList<UserPersonProfile> GetProfiles(int companyId, int? officeId, EncoreRoleType? role, OfficeTypes? officeType, UserStatus status)
        {
            return QueryProfiles(UserFilter, FilterParameters(companyId, officeId, role, officeType, status));
        }

        /// <summary>
        /// Turns the optional filters into the named parameters UserFilter reads: nulls pass
        /// through and switch their test off, enums become their int values, and status becomes
        /// null for All, true for Active and false for any other value. For example, a status other
        /// than All or Active with no office or role gives officeId null and active false, so only
        /// inactive users of the company match.
        /// </summary>
        private static object FilterParameters(int companyId, int? officeId, EncoreRoleType? role, OfficeTypes? officeType, UserStatus status)
        {
            return new
            {
                companyId, officeId, roleId = (int?)role, officeType = (int?)officeType,
                active = status == UserStatus.All ? (bool?)null : status == UserStatus.Active
            };
        }

        /// <summary>
        /// The where text is appended right after UserSelect, so it must begin with a space and may
        /// use the u, p and o aliases. Rows are read as dynamic and built into profiles by hand
        /// because of the nested Person and Office. The role query then runs once per profile on
        /// the same open connection, so N users cost N + 1 queries.
        /// </summary>
        private static IList<UserPersonProfile> QueryProfiles(string where, object parameters)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                List<UserPersonProfile> profiles = connection.Query(UserSelect + where + " ORDER BY u.UserName", parameters)
                    .Select(row => new UserPersonProfile
                    {
                        Username = (string)row.UserName,
                        IsActive = row.IsActive != 0,
                        IsLocked = row.IsLocked != 0,
                        WhoAmI = new Person
                        {
                            Id = (int)row.UserId,
                            FirstName = (string)row.FirstName,
                            LastName = (string)row.LastName,
                            PersonsOffice = new DataContainers.BusinessUnits.Office
                            {
                                Id = (int)row.OfficeId, CompanyId = (int)row.CompanyId, FacilityName = (string)row.OfficeName
                            }
                        }
                    }).ToList();
                foreach (UserPersonProfile profile in profiles)
                {
                    profile.Roles = connection.Query<int>("SELECT RoleId FROM UserRole WHERE UserId = @id ORDER BY RoleId",
                        new { id = profile.WhoAmI.Id }).Select(id => (EncoreRoleType)id).ToList();
                }
                return profiles;
            }
        }

        public IList<string> GetUsersByStatus(UserStatus status)
        {
            // The user names of every user in the current identity's company with the given
            // status, in the user-name order of GetUserBriefs.
            return GetUserBriefs(Identity.CompanyId, null, null, null, status).Select(b => b.UserName).ToList();
        }

        /// <summary>
        /// The page number starts at 1: page 3 with pageSize 20 gives OFFSET 40, which is rows 41
        /// to 60. The results count covers every user of the office, not just the page.
        /// </summary>
        public List<UserSearchResult> GetUsersSearchResultsByOffice(int officeID, int page, int pageSize, GridView view, out int results)
        {
            // Only a name from _sortColumns reaches the ORDER BY text. A null view or any other
            // name falls back to UserName, and the order is ascending unless SortDescending is
            // set.
            string sortColumn = view != null && _sortColumns.Contains(view.SortColumn) ? view.SortColumn : "UserName";
            string direction = view != null && view.SortDescending ? " DESC" : string.Empty;
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                results = connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Users WHERE OfficeId = @officeID", new { officeID });
                // UserId after the chosen column fixes the order of ties, so the same call always
                // returns the same rows on each page.
                return connection.Query<UserSearchResult>(
                    "SELECT * FROM (" + UserSelect + " WHERE u.OfficeId = @officeID) ORDER BY " + sortColumn + direction +
                    ", UserId LIMIT @pageSize OFFSET @offset",
                    new { officeID, pageSize, offset = (page - 1) * pageSize }).ToList();
            }
        }

        /// <summary>
        /// The person row is inserted first because the user row takes its id. RETURNING PersonId
        /// gives the new id, which is written back into profile.WhoAmI.Id before the Users insert
        /// and SetRoles use it. The given hash is salted by SecurityBase.SaltPasswordHash before it
        /// is stored, and PasswordChanged is set to the database's current time.
        /// </summary>
        public void CreateUser(UserPersonProfile profile, int companyId, byte[] passwordHash)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                profile.WhoAmI.Id = connection.ExecuteScalar<int>(
                    "INSERT INTO Person (CompanyId, FirstName, LastName) VALUES (@companyId, @FirstName, @LastName) RETURNING PersonId",
                    new { companyId, profile.WhoAmI.FirstName, profile.WhoAmI.LastName });
                connection.Execute(
                    @"INSERT INTO Users (UserId, UserName, PasswordHash, CompanyId, OfficeId, IsActive, IsLocked, PasswordChanged)
                      VALUES (@id, @Username, @passwordHash, @companyId, @officeId, @IsActive, @IsLocked, datetime('now'))",
                    new { id = profile.WhoAmI.Id, profile.Username, passwordHash = SecurityBase.SaltPasswordHash(passwordHash), companyId, officeId = profile.WhoAmI.PersonsOffice.Id, profile.IsActive, profile.IsLocked });
                SetRoles(connection, profile);
            }
        }

        public bool UpdateUser(string originalUserName, UserPersonProfile profile, byte[] passwordHash)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The user is found by the old name, so the profile may carry a new Username.
                // ExecuteScalar<int> gives 0 when there is no row, and then the method returns
                // false without changing anything.
                int id = connection.ExecuteScalar<int>("SELECT UserId FROM Users WHERE UserName = @originalUserName", new { originalUserName });
                if (id == 0)
                {
                    return false;
                }
                profile.WhoAmI.Id = id;
                // A null passwordHash keeps the stored hash and its PasswordChanged time through
                // COALESCE and CASE; a non-null hash is salted and sets the time to now.
                connection.Execute(
                    @"UPDATE Users SET UserName = @Username, OfficeId = @officeId, IsActive = @IsActive, IsLocked = @IsLocked,
                             PasswordHash = COALESCE(@passwordHash, PasswordHash),
                             PasswordChanged = CASE WHEN @passwordHash IS NULL THEN PasswordChanged ELSE datetime('now') END
                      WHERE UserId = @id;
                      UPDATE Person SET FirstName = @FirstName, LastName = @LastName WHERE PersonId = @id;",
                    new { id, profile.Username, officeId = profile.WhoAmI.PersonsOffice.Id, profile.IsActive, profile.IsLocked,
                          passwordHash = passwordHash == null ? null : SecurityBase.SaltPasswordHash(passwordHash),
                          profile.WhoAmI.FirstName, profile.WhoAmI.LastName });
                SetRoles(connection, profile);
                return true;
            }
        }

        /// <summary>
        /// Replaces rather than merges: every role row of the user is deleted, then one row is
        /// inserted for each distinct role in profile.Roles. Duplicate roles in the list therefore
        /// insert once, and an empty list leaves the user with no roles. profile.WhoAmI.Id must
        /// already hold the user's id.
        /// </summary>
        private static void SetRoles(SqliteConnection connection, UserPersonProfile profile)
        {
            connection.Execute("DELETE FROM UserRole WHERE UserId = @id", new { id = profile.WhoAmI.Id });
            foreach (EncoreRoleType role in profile.Roles.Distinct())
            {
                connection.Execute("INSERT INTO UserRole (UserId, RoleId) VALUES (@id, @roleId)", new { id = profile.WhoAmI.Id, roleId = (int)role });
            }
        }

        public bool UpdateUsersOffice(int newOfficeID, List<int> userIDs)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // One statement both checks and updates: the update applies only when the number
                // of existing users among userIDs equals userIDs.Count. Dapper expands IN @userIDs
                // into one parameter per element. Example: {4, 9} with both users present updates
                // 2 rows and returns true. {4, 99} updates none and returns false. {4, 4} counts 1
                // user against 2 ids, so it also updates none and returns false.
                return connection.Execute("UPDATE Users SET OfficeId = @newOfficeID WHERE UserId IN @userIDs AND (SELECT COUNT(*) FROM Users WHERE UserId IN @userIDs) = @count",
                    new { newOfficeID, userIDs, count = userIDs.Count }) == userIDs.Count;
            }
        }

        public int GetCompanyIDByUsername(string username)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Returns 0 when no user has the name, because ExecuteScalar<int> turns a missing
                // row into the default value.
                return connection.ExecuteScalar<int>("SELECT CompanyId FROM Users WHERE UserName = @username", new { username });
            }
        }

        public IList<UserPersonProfile> SearchUsers(UserSearchOptions searchOptions, string searchValue)
        {
            // Any option other than FirstName or LastName searches the user name.
            string column = searchOptions == UserSearchOptions.FirstName ? "p.FirstName" : searchOptions == UserSearchOptions.LastName ? "p.LastName" : "u.UserName";
            // A prefix match: the value Sm matches names that start with Sm. Any % or _ in
            // searchValue acts as a LIKE wildcard.
            return QueryProfiles(" WHERE " + column + " LIKE @pattern", new { pattern = searchValue + "%" });
        }

        public IList<UserPersonProfile> GetCompanyAdminUsersForCompany(int companyId)
        {
            // Every user of the company that has role id 1, as AdminFilter selects.
            return QueryProfiles(" WHERE u.CompanyId = @companyId" + AdminFilter, new { companyId });
        }

        public IList<UserPersonProfile> GetOfficeAdminUsersForUserName(string username)
        {
            // The subquery gives null for an unknown user name, and OfficeId = NULL matches no
            // row, so the list is then empty.
            return QueryProfiles(" WHERE u.OfficeId = (SELECT OfficeId FROM Users WHERE UserName = @username)" + AdminFilter, new { username });
        }

        public bool HasAssignedPatients(string username)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // True when any patient has this user as ClinicianId.
                return connection.ExecuteScalar<bool>(
                    "SELECT EXISTS (SELECT 1 FROM Patient pa JOIN Users u ON u.UserId = pa.ClinicianId WHERE u.UserName = @username)",
                    new { username });
            }
        }

        #endregion

        #region Roles and preferences

        public IList<string> GetRoleNames()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Sorted by RoleId, the same order GetUserRoles and GetAssignableRoles use.
                return connection.Query<string>("SELECT Name FROM Role ORDER BY RoleId").ToList();
            }
        }

        public IList<EncoreRoleType> GetAssignableRoles(EncoreRoleType? creator, OfficeTypes? officeType)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A null creator skips the RoleAssignment test and a null office type skips the
                // RoleOfficeType test, so with both null every role comes back. Otherwise a role
                // must be listed as assignable by the creator and allowed for the office type.
                return connection.Query<int>(
                    @"SELECT RoleId FROM Role r
                      WHERE (@creator IS NULL OR EXISTS (SELECT 1 FROM RoleAssignment a WHERE a.CreatorRoleId = @creator AND a.RoleId = r.RoleId))
                        AND (@officeType IS NULL OR EXISTS (SELECT 1 FROM RoleOfficeType t WHERE t.RoleId = r.RoleId AND t.OfficeType = @officeType))
                      ORDER BY RoleId",
                    new { creator = (int?)creator, officeType = (int?)officeType }).Select(id => (EncoreRoleType)id).ToList();
            }
        }

        public IDictionary<int, object> GetUserPreferences(int userId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Each value is stored as invariant-culture text together with the .NET full type
                // name that SaveUserPreference wrote. It is rebuilt here with Enum.Parse for enums
                // and with Convert.ChangeType for other types. Example: the stored text 2.5 with
                // type System.Double comes back as the double 2.5.
                return connection.Query("SELECT PreferenceKey, Value, ValueType FROM UserPreference WHERE UserId = @userId", new { userId })
                    .ToDictionary(row => (int)row.PreferenceKey,
                        row =>
                        {
                            // Type.GetType with a bare full name looks only in the core library
                            // and the calling assembly. A name it cannot resolve gives null, and
                            // the next line then throws, which fails the whole call.
                            Type type = Type.GetType((string)row.ValueType);
                            return type.IsEnum ? Enum.Parse(type, (string)row.Value) : Convert.ChangeType((string)row.Value, type, CultureInfo.InvariantCulture);
                        });
            }
        }

        public bool SaveUserPreference(int userId, int preferenceKey, object value)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The SELECT ... WHERE EXISTS inserts nothing for an unknown user, so the method
                // returns false; otherwise one row is written and it returns true. The value is
                // written with Convert.ToString in the invariant culture so that
                // GetUserPreferences can parse it back the same way. A null value throws at
                // value.GetType().
                return connection.Execute(
                    @"INSERT OR REPLACE INTO UserPreference (UserId, PreferenceKey, Value, ValueType)
                      SELECT @userId, @preferenceKey, @value, @valueType WHERE EXISTS (SELECT 1 FROM Users WHERE UserId = @userId)",
                    new { userId, preferenceKey, value = Convert.ToString(value, CultureInfo.InvariantCulture), valueType = value.GetType().FullName }) == 1;
            }
        }

        #endregion

        #region Physicians

        /// <summary>The physicians the condition (on ph and p) picks, by last and first name.</summary>
        internal static IList<Physician> QueryPhysicians(SqliteConnection connection, string where, object parameters)
        {
            // Dapper multi-mapping splits each row at the splitOn columns. The columns before Id
            // go to Physician, Id through LastName go to Person, PersonId through Country go to
            // the address, and CompanyId onward go to a dynamic contact part. The where text
            // follows the Physician–Person join directly, so it may add further joins before its
            // WHERE clause.
            return connection.Query<Physician, Person, AddressDC, dynamic, Physician>(
                @"SELECT ph.Title, ph.GroupPractice, ph.ExternalId, ph.IsActive, p.PersonId AS Id, p.FirstName, p.LastName, ph.PersonId,
                         ph.Street1, ph.Street2, ph.City, ph.State, ph.PostalCode, ph.Country, ph.CompanyId, ph.Phone, ph.Fax, ph.Email
                  FROM Physician ph JOIN Person p ON p.PersonId = ph.PersonId " + where + " ORDER BY p.LastName, p.FirstName",
                (physician, person, address, contact) =>
                {
                    physician.AssociatedPerson = person;
                    physician.Address = address;
                    // Phone, fax and email come from the dynamic part and are keyed by
                    // ContactMethodType.
                    physician.ContactMethods = new ContactMethods
                    {
                        { ContactMethodType.Phone, contact.Phone }, { ContactMethodType.Fax, contact.Fax }, { ContactMethodType.Email, contact.Email }
                    };
                    return physician;
                },
                parameters, splitOn: "Id,PersonId,CompanyId").ToList();
        }

        public Physician GetPhysician(int physicianId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Gives null when no physician has that person id. Unlike GetPhysicians, this also
                // returns physicians marked deleted.
                return QueryPhysicians(connection, "WHERE ph.PersonId = @physicianId", new { physicianId }).SingleOrDefault();
            }
        }

        public IList<Physician> GetPhysicians(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return QueryPhysicians(connection, "WHERE ph.CompanyId = @companyId AND ph.IsDeleted = 0", new { companyId });
            }
        }

        public IList<Physician> GetPhysiciansByFilter(PhysicianSearchType searchType, string searchText)
        {
            string column = searchType == PhysicianSearchType.FirstName ? "p.FirstName"
                : searchType == PhysicianSearchType.GroupPractice ? "ph.GroupPractice" : "p.LastName";
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Any search type other than FirstName or GroupPractice searches the last name.
                // The match is a prefix match within the current identity's company, and deleted
                // physicians are left out.
                return QueryPhysicians(connection, "WHERE ph.CompanyId = @companyId AND ph.IsDeleted = 0 AND " + column + " LIKE @pattern",
                    new { companyId = Identity.CompanyId, pattern = searchText + "%" });
            }
        }

        /// <summary>
        /// Returns false without writing anything when the user name is taken. Otherwise the roles
        /// are set to Physician alone, profile.Password is hashed, and CreateUser writes the person
        /// and user rows and sets profile.WhoAmI.Id. The Physician row is then added with that id
        /// on a new connection.
        /// </summary>
        public bool CreatePhysicianFromProfile(UserPersonProfile profile)
        {
            if (UserExists(profile.Username))
            {
                return false;
            }
            profile.Roles = new List<EncoreRoleType> { EncoreRoleType.Physician };
            int companyId = Identity.CompanyId;
            CreateUser(profile, companyId, SecurityBase.HashPassword(profile.Password));
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("INSERT INTO Physician (PersonId, CompanyId) VALUES (@id, @companyId)", new { id = profile.WhoAmI.Id, companyId });
            }
            return true;
        }

        public bool UpdatePhysicianFromProfile(string oldUserName, UserPersonProfile profile)
        {
            if (!UserExists(oldUserName))
            {
                return false;
            }
            // The current roles are read first because UpdateUser replaces roles from
            // profile.Roles, so this keeps them unchanged.
            profile.Roles = GetUserRoles(oldUserName);
            // An empty or null Password passes a null hash, which UpdateUser treats as keeping the
            // stored password.
            UpdateUser(oldUserName, profile, string.IsNullOrEmpty(profile.Password) ? null : SecurityBase.HashPassword(profile.Password));
            return true;
        }

        public void InsertPhysicianInvitation(PhysicianInvitation physicianInvitation)
        {
            // An empty Guid is replaced by a new one and written back to the object, so the caller
            // can read the key that was stored.
            if (physicianInvitation.InvitationGuid == Guid.Empty)
            {
                physicianInvitation.InvitationGuid = Guid.NewGuid();
            }
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The invitation itself is the parameter set; Dapper matches each @Name to one of
                // its properties.
                connection.Execute(
                    @"INSERT INTO PhysicianInvitation (InvitationGuid, CompanyId, PhysicianId, Email, InvitedBy, Confirmed)
                      VALUES (@InvitationGuid, @CompanyId, @PhysicianId, @Email, @InvitedBy, @Confirmed)",
                    physicianInvitation);
            }
        }

        public PhysicianInvitation GetPhysicianInvitation(Guid invitationGuid)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QuerySingleOrDefault<PhysicianInvitation>(
                    "SELECT InvitationGuid, CompanyId, PhysicianId, Email, InvitedBy, Confirmed FROM PhysicianInvitation WHERE InvitationGuid = @invitationGuid",
                    new { invitationGuid });
            }
        }

        public void ConfirmPhysicianInvitation(PhysicianInvitation physicianInvitation)
        {
            // The flag is set on the object before the write, so it reads true even when no row
            // has that Guid.
            physicianInvitation.Confirmed = true;
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE PhysicianInvitation SET Confirmed = 1 WHERE InvitationGuid = @InvitationGuid", physicianInvitation);
            }
        }

        public IList<Physician> GetAuthorizedPhysicians(string username)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The joins go into the where slot of QueryPhysicians, ahead of its ORDER BY. A
                // physician appears once for each UserPhysician row that links it to the user.
                return QueryPhysicians(connection,
                    "JOIN UserPhysician up ON up.PhysicianId = ph.PersonId JOIN Users u ON u.UserId = up.UserId WHERE u.UserName = @username",
                    new { username });
            }
        }

        public void AuthorizePhysician(string username, int physicianId, bool authorize)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Granting inserts nothing for an unknown user name, and INSERT OR IGNORE skips a
                // row that a constraint would reject instead of failing. Revoking deletes only
                // that user–physician pair.
                connection.Execute(authorize
                    ? "INSERT OR IGNORE INTO UserPhysician (UserId, PhysicianId) SELECT UserId, @physicianId FROM Users WHERE UserName = @username"
                    : "DELETE FROM UserPhysician WHERE PhysicianId = @physicianId AND UserId = (SELECT UserId FROM Users WHERE UserName = @username)",
                    new { username, physicianId });
            }
        }

        #endregion

        #region Patient groups

        public IList<PatientGroup> GetPatientGroupsByCompany(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<PatientGroup>(
                    "SELECT PatientGroupId, Name FROM PatientGroup WHERE CompanyId = @companyId ORDER BY Name", new { companyId }).ToList();
            }
        }

        public IList<PatientGroup> GetPatientGroupsAssignedToUser(int companyId, int userId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<PatientGroup>(
                    @"SELECT g.PatientGroupId, g.Name FROM PatientGroup g JOIN UserPatientGroup ug ON ug.PatientGroupId = g.PatientGroupId
                      WHERE g.CompanyId = @companyId AND ug.UserId = @userId ORDER BY g.Name",
                    new { companyId, userId }).ToList();
            }
        }

        public bool UpdatePatientGroupAssignedToUser(int companyId, int userId, IList<int> groupIDs)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Checks before writing: the number of groupIDs that belong to companyId must
                // equal the number of distinct ids, otherwise the method returns false and the
                // user's assignments are left unchanged. Example: {3, 3, 8} with both groups in
                // the company counts 2 against 2 distinct ids and passes.
                if (connection.ExecuteScalar<int>("SELECT COUNT(*) FROM PatientGroup WHERE CompanyId = @companyId AND PatientGroupId IN @groupIDs",
                    new { companyId, groupIDs }) != groupIDs.Distinct().Count())
                {
                    return false;
                }
                // The delete removes all of the user's group rows, without regard to companyId.
                // Because an enumerable of parameter objects is passed, Dapper runs the INSERT
                // once for each distinct id.
                connection.Execute("DELETE FROM UserPatientGroup WHERE UserId = @userId", new { userId });
                connection.Execute("INSERT INTO UserPatientGroup (UserId, PatientGroupId) VALUES (@userId, @groupId)",
                    groupIDs.Distinct().Select(groupId => new { userId, groupId }));
                return true;
            }
        }

        #endregion
    }
}
