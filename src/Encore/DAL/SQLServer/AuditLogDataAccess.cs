/*
 * Writes one audit record per call to the AuditLog table, opening its own connection for each
 * insert.
 */
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    public class AuditLogDataAccess : IAuditLogDataAccess
    {
        public void InsertAudit(UserAction action, int companyId, int officeId, int userId, int patientId, string userName, string details)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The action is stored as its integer value, and AuditTime comes from SQLite's
                // datetime('now'), which gives the current UTC time as text.
                connection.Execute(
                    @"INSERT INTO AuditLog (UserAction, CompanyId, OfficeId, UserId, PatientId, UserName, Details, AuditTime)
                      VALUES (@action, @companyId, @officeId, @userId, @patientId, @userName, @details, datetime('now'))",
                    new { action = (int)action, companyId, officeId, userId, patientId, userName, details });
            }
        }
    }
}
