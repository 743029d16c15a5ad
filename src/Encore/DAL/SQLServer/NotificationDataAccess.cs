using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of patient notifications.
    /// </summary>
    public class NotificationDataAccess : INotificationDataAccess
    {
        public IList<PriorityItem> GetPriorityItems(string userName, NotificationCategory category, PatientSearchType patientGroup)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                var user = connection.QuerySingle("SELECT UserId, CompanyId FROM Users WHERE UserName = @userName", new { userName });
                return connection.Query<PriorityItem, PatientBrief, PriorityItem>(
                    @"SELECT n.NotificationId, n.Category, n.Message, n.Created,
                             pa.PatientId AS PatientID, p.FirstName, p.LastName, pa.OfficeId, pa.ClinicianId, pa.IsActive
                      FROM PatientNotification n JOIN Patient pa ON pa.PatientId = n.PatientId JOIN Person p ON p.PersonId = pa.PatientId
                      WHERE n.IsPriority = 1 AND n.Acknowledged = 0 AND (@category = 0 OR n.Category = @category) AND " +
                    PatientDataAccess.VisiblePatients(patientGroup) + " ORDER BY n.Created, n.NotificationId",
                    (item, patient) =>
                    {
                        item.Patient = patient;
                        return item;
                    },
                    new { userId = (int)user.UserId, companyId = (int)user.CompanyId, category = (int)category }, splitOn: "PatientID").ToList();
            }
        }

        public void AcknowledgeNotifications(IList<int> notificationIds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE PatientNotification SET Acknowledged = 1 WHERE NotificationId IN @notificationIds", new { notificationIds });
            }
        }
    }
}
