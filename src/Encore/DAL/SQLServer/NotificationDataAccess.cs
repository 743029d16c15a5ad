/*
 * Stores and reads patient, physician and company notifications. Reads of patient notifications
 * look up the named user and reuse PatientDataAccess.VisiblePatients, so the @userId and
 * @companyId parameters passed here must fit that condition. Writes that change patient
 * notifications by id or by patient append OwnPatient, so they touch only the notifications of
 * patients in the signed-in user's company. Acknowledging and deleting only set flags, and the
 * reads skip deleted rows.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of patient, physician and company notifications.
    /// </summary>
    public class NotificationDataAccess : INotificationDataAccess
    {
        /// <summary>The condition that a notification is of a patient of the signed-in user's company (@companyId).</summary>
        private const string OwnPatient = " AND PatientId IN (SELECT PatientId FROM Patient WHERE CompanyId = @companyId)";

        /// <summary>
        /// Read from the security instance on every use, so it reflects the user who is signed in
        /// at call time.
        /// </summary>
        private static int CurrentCompanyId
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID; }
        }

        public IList<PriorityItem> GetPriorityItems(string userName, NotificationCategory category, PatientSearchType patientGroup)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // QuerySingle throws when no user, or more than one user, has this name.
                var user = connection.QuerySingle("SELECT UserId, CompanyId FROM Users WHERE UserName = @userName", new { userName });
                // Multi-mapping: columns from PatientID onward fill the PatientBrief, and the
                // earlier ones fill the PriorityItem. A category of 0 means any category.
                // Unacknowledged, undeleted priority items come back oldest first.
                return connection.Query<PriorityItem, PatientBrief, PriorityItem>(
                    @"SELECT n.NotificationId, n.Category, n.Message, n.Created,
                             pa.PatientId AS PatientID, p.FirstName, p.LastName, pa.OfficeId, pa.ClinicianId, pa.IsActive
                      FROM PatientNotification n JOIN Patient pa ON pa.PatientId = n.PatientId JOIN Person p ON p.PersonId = pa.PatientId
                      WHERE n.IsPriority = 1 AND n.Acknowledged = 0 AND n.Deleted = 0 AND (@category = 0 OR n.Category = @category) AND " +
                    PatientDataAccess.VisiblePatients(patientGroup) + " ORDER BY n.Created, n.NotificationId",
                    (item, patient) =>
                    {
                        item.Patient = patient;
                        return item;
                    },
                    new { userId = (int)user.UserId, companyId = (int)user.CompanyId, category = (int)category }, splitOn: "PatientID").ToList();
            }
        }

        public IList<PatientNotification> GetPatientNotifications(int? patientId, string userName, PatientSearchType scope,
            NotificationCategory category, Status status)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Unlike GetPriorityItems, an unknown user name is tolerated; its user and company
                // ids become 0 in the parameters below.
                var user = connection.QuerySingleOrDefault("SELECT UserId, CompanyId FROM Users WHERE UserName = @userName", new { userName });
                // A given patientId replaces the visibility condition, so neither scope nor the
                // user's company narrows the result. Status.All maps to null, which drops the
                // acknowledged filter; Status.Closed asks for acknowledged rows, and any other
                // status asks for unacknowledged ones. Rows come newest first.
                return connection.Query<PatientNotification>(
                    @"SELECT n.NotificationId, n.PatientId, p.FirstName || ' ' || p.LastName AS PatientName, n.Category, n.Event, n.Message, n.Data,
                             n.IsPriority, n.Acknowledged, n.Created
                      FROM PatientNotification n JOIN Patient pa ON pa.PatientId = n.PatientId JOIN Person p ON p.PersonId = pa.PatientId
                      WHERE n.Deleted = 0 AND (@category = 0 OR n.Category = @category) AND (@acknowledged IS NULL OR n.Acknowledged = @acknowledged)
                        AND " + (patientId.HasValue ? "n.PatientId = @patientId" : PatientDataAccess.VisiblePatients(scope)) +
                    " ORDER BY n.Created DESC, n.NotificationId DESC",
                    new
                    {
                        patientId, category = (int)category, acknowledged = status == Status.All ? (bool?)null : status == Status.Closed,
                        userId = user != null ? (int)user.UserId : 0, companyId = user != null ? (int)user.CompanyId : 0
                    }).ToList();
            }
        }

        public IList<CompanyNotification> GetCompanyNotifications(int companyId, NotificationType notificationType)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Newest first, with NotificationId breaking ties between equal Created values.
                return connection.Query<CompanyNotification>(
                    @"SELECT NotificationId, CompanyId, NotificationType, Event, SerialNumber, PatientName, Message, Created FROM CompanyNotification
                      WHERE CompanyId = @companyId AND NotificationType = @notificationType ORDER BY Created DESC, NotificationId DESC",
                    new { companyId, notificationType = (int)notificationType }).ToList();
            }
        }

        public void AcknowledgeNotifications(IList<int> notificationIds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Dapper expands IN @notificationIds into one parameter per id. Ids that belong to
                // other companies' patients are left untouched by OwnPatient.
                connection.Execute("UPDATE PatientNotification SET Acknowledged = 1 WHERE NotificationId IN @notificationIds" + OwnPatient, new { notificationIds, companyId = CurrentCompanyId });
            }
        }

        public void DeleteNotifications(IList<int> notificationIds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Soft delete: the row stays, and every read in this class skips it through
                // Deleted = 0.
                connection.Execute("UPDATE PatientNotification SET Deleted = 1 WHERE NotificationId IN @notificationIds" + OwnPatient, new { notificationIds, companyId = CurrentCompanyId });
            }
        }

        public void DeleteNotificationsByPatient(int patientId, NotificationCategory category)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A category of 0 deletes every category of the patient's notifications, the same
                // convention the reads use.
                connection.Execute("UPDATE PatientNotification SET Deleted = 1 WHERE PatientId = @patientId AND (@category = 0 OR Category = @category)" + OwnPatient,
                    new { patientId, category = (int)category, companyId = CurrentCompanyId });
            }
        }

        public void InsertPatientNotification(PatientNotification notification)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Enum fields are passed as ints, and the id from RETURNING is written back into
                // the notification.
                notification.NotificationId = connection.ExecuteScalar<int>(
                    @"INSERT INTO PatientNotification (PatientId, Category, Event, Message, Data, IsPriority, Acknowledged, Created)
                      VALUES (@PatientId, @Category, @Event, @Message, @Data, @IsPriority, @Acknowledged, @Created) RETURNING NotificationId",
                    new { notification.PatientId, Category = (int)notification.Category, Event = (int)notification.Event, notification.Message,
                          notification.Data, notification.IsPriority, notification.Acknowledged, notification.Created });
            }
        }

        public void InsertPhysicianNotification(PhysicianNotification notification)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The notification object itself supplies the parameters, matched by property
                // name.
                notification.NotificationId = connection.ExecuteScalar<int>(
                    @"INSERT INTO PhysicianNotification (PhysicianId, PatientId, Message, Created)
                      VALUES (@PhysicianId, @PatientId, @Message, @Created) RETURNING NotificationId", notification);
            }
        }

        public void InsertCompanyNotification(CompanyNotification notification)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                notification.NotificationId = connection.ExecuteScalar<int>(
                    @"INSERT INTO CompanyNotification (CompanyId, NotificationType, Event, SerialNumber, PatientName, Message, Created)
                      VALUES (@CompanyId, @NotificationType, @Event, @SerialNumber, @PatientName, @Message, @Created) RETURNING NotificationId",
                    new { notification.CompanyId, NotificationType = (int)notification.NotificationType, Event = (int)notification.Event,
                          notification.SerialNumber, notification.PatientName, notification.Message, notification.Created });
            }
        }

        public void SetCMSAchievedNotificationRequired(int patientId, bool required)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The flag lives on the Patient row, not in a notification table.
                connection.Execute("UPDATE Patient SET CMSNotificationRequired = @required WHERE PatientId = @patientId", new { patientId, required });
            }
        }

        public bool IsCMSAchievedNotificationRequired(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Returns false for a missing patient or a NULL flag, because Dapper maps a null
                // scalar to default(bool).
                return connection.ExecuteScalar<bool>("SELECT CMSNotificationRequired FROM Patient WHERE PatientId = @patientId", new { patientId });
            }
        }
    }
}
