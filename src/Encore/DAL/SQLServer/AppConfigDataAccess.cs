using Dapper;
using Encore.DAL.Interface;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of the installation's configuration.
    /// </summary>
    public class AppConfigDataAccess : IAppConfigDataAccess
    {
        public string GetCurrentDatabaseVersion()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<string>("SELECT Version FROM SchemaVersion WHERE Id = 1");
            }
        }

        public string GetSystemSetting(string name)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<string>("SELECT Value FROM SystemSetting WHERE Name = @name", new { name });
            }
        }
    }
}
