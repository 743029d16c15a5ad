/*
 * Stores and reads reminders in SQLite through Dapper, and each method opens its own connection
 * from EncoreDatabase.Open and disposes it before returning. A reminder's assignments are
 * ReminderAssignment rows, one for each assigned user id and one for each assigned role.
 * InsertReminder and UpdateReminder write the reminder row first and then rewrite those rows
 * through InsertAssignments. GetReminders rebuilds the two lists for each reminder it reads.
 * Completing or deleting a reminder only sets a flag on its row, and GetReminders leaves out rows
 * whose Deleted flag is set.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of reminders; a reminder is assigned to users and/or roles (ReminderAssignment rows).
    /// </summary>
    public class ReminderDataAccess : IReminderDataAccess
    {
        public void InsertReminder(Reminder reminder)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The RETURNING clause hands back the new key, which is stored on the reminder
                // before InsertAssignments runs, because every assignment row needs it; Created is
                // taken from SQLite's clock, not from the caller.
                reminder.ReminderId = connection.ExecuteScalar<int>(
                    @"INSERT INTO Reminder (PatientId, Text, DueDate, CreatedBy, Created) VALUES (@patientId, @Text, @DueDate, @CreatedBy, datetime('now'))
                      RETURNING ReminderId",
                    new { patientId = reminder.Patient.PatientID, reminder.Text, reminder.DueDate, reminder.CreatedBy });
                // No transaction wraps the reminder insert and the assignment inserts, so each
                // statement commits on its own.
                InsertAssignments(connection, reminder);
            }
        }

        public void UpdateReminder(Reminder reminder)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Deleting every assignment and then letting InsertAssignments add the current
                // lists replaces the old set as a whole, so a user or role removed from the lists
                // loses its row; PatientId and CreatedBy are not touched by an update.
                connection.Execute("UPDATE Reminder SET Text = @Text, DueDate = @DueDate WHERE ReminderId = @ReminderId; DELETE FROM ReminderAssignment WHERE ReminderId = @ReminderId;",
                    new { reminder.ReminderId, reminder.Text, reminder.DueDate });
                InsertAssignments(connection, reminder);
            }
        }

        /// <summary>
        /// Dapper runs the INSERT once for each element of the sequence: users come first, each
        /// with a null RoleId, then roles, each with a null UserId, so every row carries exactly
        /// one of the two; with both lists empty nothing is inserted, and the int? casts give both
        /// anonymous types the same shape so Concat accepts them.
        /// </summary>
        private static void InsertAssignments(SqliteConnection connection, Reminder reminder)
        {
            connection.Execute("INSERT INTO ReminderAssignment (ReminderId, UserId, RoleId) VALUES (@reminderId, @userId, @roleId)",
                reminder.AssignedUserIds.Select(userId => new { reminderId = reminder.ReminderId, userId = (int?)userId, roleId = (int?)null })
                    .Concat(reminder.AssignedRoles.Select(role => new { reminderId = reminder.ReminderId, userId = (int?)null, roleId = (int?)role })));
        }

        public IList<Reminder> GetReminders(int? patientId, string userName, PatientSearchType scope, Status status)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                var user = connection.QuerySingleOrDefault("SELECT UserId, CompanyId FROM Users WHERE UserName = @userName", new { userName });
                // status becomes @completed: All gives null, which the IS NULL test turns into no
                // filter, Closed gives true and any other value false; Dapper splits each row at
                // the PatientID column, so the columns from there on fill a PatientBrief that is
                // attached to the reminder.
                List<Reminder> reminders = connection.Query<Reminder, PatientBrief, Reminder>(
                    @"SELECT r.ReminderId, r.Text, r.DueDate, r.CreatedBy, r.Completed,
                             pa.PatientId AS PatientID, p.FirstName, p.LastName, pa.OfficeId, pa.ClinicianId, pa.IsActive
                      FROM Reminder r JOIN Patient pa ON pa.PatientId = r.PatientId JOIN Person p ON p.PersonId = pa.PatientId
                      WHERE r.Deleted = 0 AND (@completed IS NULL OR r.Completed = @completed) AND " +
                    (patientId.HasValue ? "r.PatientId = @patientId" : PatientDataAccess.VisiblePatients(scope)) +
                    " ORDER BY r.DueDate, r.ReminderId",
                    (reminder, patient) =>
                    {
                        reminder.Patient = patient;
                        return reminder;
                    },
                    new
                    {
                        patientId, completed = status == Status.All ? (bool?)null : status == Status.Closed,
                        userId = user != null ? (int)user.UserId : 0, companyId = user != null ? (int)user.CompanyId : 0
                    }, splitOn: "PatientID").ToList();
                // Assignments are read with one query per reminder, and the reminder itself is the
                // parameter object, so its ReminderId property binds @ReminderId; rows with a
                // UserId go to AssignedUserIds, and rows with a RoleId go to AssignedRoles as
                // EncoreRoleType.
                foreach (Reminder reminder in reminders)
                {
                    var assignments = connection.Query("SELECT UserId, RoleId FROM ReminderAssignment WHERE ReminderId = @ReminderId", reminder).ToList();
                    reminder.AssignedUserIds = assignments.Where(a => a.UserId != null).Select(a => (int)a.UserId).ToList();
                    reminder.AssignedRoles = assignments.Where(a => a.RoleId != null).Select(a => (EncoreRoleType)(int)a.RoleId).ToList();
                }
                return reminders;
            }
        }

        public void CompleteReminders(IList<int> reminderIds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Dapper expands the list after IN into one parameter per id; ids that match no
                // row are passed over.
                connection.Execute("UPDATE Reminder SET Completed = 1 WHERE ReminderId IN @reminderIds", new { reminderIds });
            }
        }

        public void DeleteReminders(IList<int> reminderIds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Deletion only sets a flag: the row and its assignments stay, and GetReminders
                // filters them out with Deleted = 0.
                connection.Execute("UPDATE Reminder SET Deleted = 1 WHERE ReminderId IN @reminderIds", new { reminderIds });
            }
        }
    }
}
