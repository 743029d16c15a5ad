/*
 * Looks up the person whose PersonId equals the given user id; the join to Users means a result
 * comes back only when a user row with that id exists.
 */
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers.People;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    public class PersonDataAccess : IPersonDataAccess
    {
        public PersonData GetPersonData(int userId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Returns null when nothing matches, and throws if the join yields more than one
                // row.
                return connection.QuerySingleOrDefault<PersonData>(
                    "SELECT p.PersonId, p.CompanyId, p.FirstName, p.LastName FROM Person p JOIN Users u ON u.UserId = p.PersonId WHERE u.UserId = @userId",
                    new { userId });
            }
        }
    }
}
