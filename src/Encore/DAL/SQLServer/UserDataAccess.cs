using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of Encore users.
    /// </summary>
    public class UserDataAccess : IUserDataAccess
    {
        public EncoreIdentity GetIdentity(string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QuerySingleOrDefault<EncoreIdentity>(
                    @"SELECT u.UserName AS Name, u.UserId, u.CompanyId, u.OfficeId, o.OfficeType,
                             c.CompanyType, c.Country AS CompanyCountry
                      FROM Users u
                      JOIN Company c ON c.CompanyId = u.CompanyId
                      LEFT JOIN Office o ON o.OfficeId = u.OfficeId
                      WHERE u.UserName = @userName",
                    new { userName });
            }
        }

        public IList<EncoreRoleType> GetUserRoles(string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<int>(
                    "SELECT ur.RoleId FROM UserRole ur JOIN Users u ON u.UserId = ur.UserId WHERE u.UserName = @userName ORDER BY ur.RoleId",
                    new { userName }).Select(id => (EncoreRoleType)id).ToList();
            }
        }
    }
}
