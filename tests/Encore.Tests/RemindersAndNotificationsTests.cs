/*
 * Tests the reminders, notifications, My Day and custom questionnaire facades against the shared
 * database. Each test signs in as administrator of a newly created company and adds its own
 * patients, so audit and notification counts refer to that test's data only. Items are written
 * through the facades and checked through reads, audit-log counts and role switches made with
 * SecurityFacade.Authenticate. Together the tests show what each role may do. The administrator
 * may delete, and a clinician sees only reminders assigned to that clinician. A physician or
 * clinical assistant may only view notifications, and the support account is refused reminder
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.CustomQuestionnaire;
using Encore.DataContainers.Security;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.Tests
{
    /// <summary>
    /// Runs serially with the other database test classes, because each test changes the signed-in
    /// principal.
    /// </summary>
    [Collection("Database")]
    public class RemindersAndNotificationsTests
    {
        /// <summary>
        /// The enum is cast to int to match the numeric UserAction column. Filtering by patient
        /// keeps each test's count to its own new patient.
        /// </summary>
        private static int AuditCount(UserAction action, int patientId)
        {
            return DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE UserAction = @action AND PatientId = @patientId", new { action = (int)action, patientId });
        }

        /// <summary>
        /// Builds a reminder due three days from today. It can be assigned to a user id, a role,
        /// both, or neither; a reminder with neither is what the validator reports as
        /// errReminderAssigneeRequired.
        /// </summary>
        private static Reminder NewReminder(int patientId, string text, int? userId = null, EncoreRoleType? role = null)
        {
            Reminder reminder = new Reminder { Text = text, DueDate = DateTime.Today.AddDays(3) };
            // Setting PatientID directly relies on a new Reminder already holding a Patient
            // object.
            reminder.Patient.PatientID = patientId;
            if (userId.HasValue)
            {
                reminder.AssignedUserIds.Add(userId.Value);
            }
            if (role.HasValue)
            {
                reminder.AssignedRoles.Add(role.Value);
            }
            return reminder;
        }

        [Fact]
        public void RemindersAreValidatedSavedAndSeenByTheirAssignees()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            string admin = SecurityFacade.CurrentIdentity.Name;
            int patientId = DatabaseFixture.AddPatient().PatientID;
            int colleague = DatabaseFixture.Sql<int>("SELECT UserId FROM Users WHERE UserName = @name", new { name = DatabaseFixture.AddUser("Clinic#2026", EncoreRoleType.Clinician, companyId, SecurityFacade.CurrentIdentity.OfficeId) });

            // An empty reminder yields four error keys in this fixed order: text, due date,
            // patient, assignee. Assert.Equal compares the key sequence, so the order matters.
            Assert.Equal(new[] { "errReminderTextRequired", "errReminderDueDateRequired", "errReminderPatientInvalid", "errReminderAssigneeRequired" },
                RemindersFacade.SaveReminder(new Reminder()).Select(r => r.Key));
            Assert.True(RemindersFacade.SaveReminder(NewReminder(patientId, "Call about mask", colleague)).IsValid);
            Assert.True(RemindersFacade.SaveReminder(NewReminder(patientId, "Check compliance", null, EncoreRoleType.SystemAdministrator)).IsValid);
            // Each valid save writes one RemainderCreated row for the patient.
            Assert.Equal(2, AuditCount(UserAction.RemainderCreated, patientId));

            // the administrator wrote both, so sees both; the colleague sees only the one assigned to the colleague
            Assert.Equal(2, RemindersFacade.GetRemindersByUser(admin, Status.Open, PatientSearchType.AllPatients).Count);
            // Changing the text and then completing the reminder moves it to the Closed list with
            // the new text.
            IList<Reminder> byPatient = RemindersFacade.GetRemindersByPatient(patientId, Status.Open);
            Reminder mask = byPatient.Single(r => r.Text == "Call about mask");
            mask.Text = "Call about mask fit";
            Assert.True(RemindersFacade.UpdateReminder(mask).IsValid);
            RemindersFacade.MarkAsCompleted(new List<Reminder> { mask });
            Assert.Equal("Call about mask fit", RemindersFacade.GetRemindersByPatient(patientId, Status.Closed).Single().Text);
            // Deleting the remaining open reminder leaves one audit row for each of the update,
            // complete and delete actions.
            RemindersFacade.MarkAsDeleted(RemindersFacade.GetRemindersByPatient(patientId, Status.Open));
            Assert.Empty(RemindersFacade.GetRemindersByPatient(patientId, Status.Open));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { UserAction.RemainderUpdated, UserAction.RemainderCompleted, UserAction.RemainderDeleted }.Select(a => AuditCount(a, patientId)));

            string colleagueName = DatabaseFixture.Sql<string>("SELECT UserName FROM Users WHERE UserId = @colleague", new { colleague });
            // New reminders are added here because the earlier ones are already closed or deleted.
            Assert.True(RemindersFacade.SaveReminder(NewReminder(patientId, "Admins only", null, EncoreRoleType.SystemAdministrator)).IsValid);
            Assert.True(RemindersFacade.SaveReminder(NewReminder(patientId, "For the colleague", colleague)).IsValid);
            // From here the colleague is signed in, so the next lookup runs with the clinician's
            // rights.
            SecurityFacade.Authenticate(colleagueName, "Clinic#2026");
            // Of the colleague's open reminders, filtering for Delete access leaves only the one
            // assigned to the colleague by id; the administrator-role reminder is dropped.
            Assert.Equal(new[] { "For the colleague" }, ReminderFacade.FilterRemindersWithAccessLevels(
                ReminderFacade.Factory().GetRemindersByUser(colleagueName, Status.Open, PatientSearchType.AllPatients), AccessLevelTypes.Delete).Select(r => r.Text));
            SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword);
            // This refusal is System.Security.SecurityException, not the Encore.Exception type
            // that the other tests expect.
            Assert.Throws<System.Security.SecurityException>(() => RemindersFacade.GetRemindersByUser(colleagueName, Status.Open, PatientSearchType.AllPatients));
        }

        [Fact]
        public void NotificationsAreGeneratedFromEvents()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;

            // Only HighLeak produces a notification here. ComplianceAchieved produces none until
            // SetCMSAchievedNotificationRequiredFlag is called.
            NotificationsFacade.GenerateNotifications(companyId, patientId, NotificationEvent.HighLeak | NotificationEvent.ComplianceAchieved, "52", TransportTypes.Modem);
            Assert.Equal(new[] { "High leak by Modem" }, NotificationsFacade.GetNotificationsByPatient(patientId, NotificationCategory.All).Select(n => n.Item.Message));
            NotificationsFacade.SetCMSAchievedNotificationRequiredFlag(patientId);
            // With the flag set, the compliance message carries the transport and the start and
            // end dates in yyyy-MM-dd form. ModemNotCommunicating with serial SN123 adds a company
            // modem notification, which is read back below.
            NotificationsFacade.GenerateNotifications(companyId, patientId, NotificationEvent.ComplianceAchieved | NotificationEvent.ModemNotCommunicating, "SN123",
                new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), TransportTypes.SmartCard);
            // Single() below shows this second ComplianceAchieved call adds no further compliance
            // notification once the first one exists.
            NotificationsFacade.GenerateNotifications(companyId, patientId, NotificationEvent.ComplianceAchieved, null, TransportTypes.SmartCard);
            Assert.Equal("Compliance achieved by SmartCard (2026-11-01 to 2026-11-30)",
                NotificationsFacade.GetNotificationsByPatient(patientId, NotificationCategory.Compliance).Single().Item.Message);

            // The questionnaire notification is filed under the Questionnaire category. The
            // physician notification goes to its own table, and the EDI event writes one company
            // notification.
            NotificationsFacade.GenerateQuestionnaireNotification(new PatientNotification { PatientId = patientId, Message = "ESS due" });
            NotificationsFacade.InsertNotfication(new PatientNotification { PatientId = patientId, Category = NotificationCategory.Therapy, Message = "High leak by Modem" });
            NotificationsFacade.InsertNotfication(new PhysicianNotification { PhysicianId = 1, PatientId = patientId, Message = "New data" });
            NotificationsFacade.GenerateEDIRelatedNotifications(companyId, NotificationEvent.EDIImportFailed, NotificationType.EDI);
            Assert.Equal("ESS due", NotificationsFacade.GetNotificationsByPatient(patientId, NotificationCategory.Questionnaire).Single().Item.Message);
            Assert.Equal(1, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM PhysicianNotification WHERE PatientId = @patientId", new { patientId }));
            Assert.Equal(new[] { "EDI import failed" }, DatabaseFixture.Sql<string>("SELECT group_concat(Message) FROM CompanyNotification WHERE CompanyId = @companyId AND NotificationType = 3", new { companyId }).Split(','));

            int total;
            // Page 1 with size 10, filtered by serial. The out total counts every match, not just
            // the page, and here finds only SN123.
            IList<CompanyNotification> modem = NotificationsFacade.GetModemNotificationsForCompanyByUser(SecurityFacade.CurrentIdentity.Name, companyId, 1, 10,
                ModemNotificationSearchType.SerialNumber, "SN1", FilterFunction.Equal, SortOrder.Descending, ModemNotificationsSortColumn.Date, out total);
            Assert.Equal(1, total);
            Assert.Equal("SN123", modem.Single().SerialNumber);
            // Backdating the Created time by five days makes this notification the only match for
            // a "before today" date filter, since SN123 was created now.
            NotificationsFacade.InsertNotfication(new CompanyNotification { CompanyId = companyId, NotificationType = NotificationType.Modem, SerialNumber = "SN900", Message = "Modem not communicating", Created = DateTime.UtcNow.AddDays(-5) });
            Assert.Equal("SN900", NotificationsFacade.GetModemNotificationsForCompanyByUser(SecurityFacade.CurrentIdentity.Name, companyId, 1, 10,
                ModemNotificationSearchType.Date, DateTime.UtcNow.Date, FilterFunction.Before, SortOrder.Ascending, ModemNotificationsSortColumn.SerialNumber, out total).Single().SerialNumber);
            // Company 1 is not the signed-in administrator's company, so its modem list comes back
            // empty.
            Assert.Empty(NotificationsFacade.GetModemNotificationsForCompanyByUser(SecurityFacade.CurrentIdentity.Name, 1, 1, 10,
                ModemNotificationSearchType.All, null, FilterFunction.Equal, SortOrder.Ascending, ModemNotificationsSortColumn.Date, out total));
        }

        [Fact]
        public void NotificationsAreReadMergedAndActedOnWithAccessLevels()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            string admin = SecurityFacade.CurrentIdentity.Name;
            int patientId = DatabaseFixture.AddPatient().PatientID;
            int otherPatient = DatabaseFixture.AddPatient().PatientID;
            // The first patient gets four notifications: three therapy (two HighLeak, one HighAHI)
            // and one compliance. The other patient gets one HighLeak.
            NotificationsFacade.GenerateNotifications(companyId, patientId, NotificationEvent.HighLeak | NotificationEvent.HighAHI | NotificationEvent.ComplianceNotMet, null, TransportTypes.Modem);
            NotificationsFacade.GenerateNotifications(companyId, patientId, NotificationEvent.HighLeak, null, TransportTypes.Modem);
            NotificationsFacade.GenerateNotifications(companyId, otherPatient, NotificationEvent.HighLeak, null, TransportTypes.Modem);

            int pageCount;
            // With three therapy items at two per page there are two pages. Sorting by Message
            // descending puts both "High leak" entries before "High AHI".
            var page = NotificationsFacade.GetNotificationsByPatient(patientId, NotificationCategory.Therapy, 1, 2, "Message", "DESC", out pageCount);
            Assert.Equal(2, pageCount);
            Assert.Equal(new[] { "High leak by Modem", "High leak by Modem" }, page.Select(n => n.Item.Message));
            Assert.All(page, n => Assert.Equal(AccessLevelTypes.Delete, n.AccessLevel));
            // Merging groups equal notifications. The page collapses to one entry of count 2, and
            // all four of the patient's notifications collapse to three groups.
            Assert.Equal(2, NotificationsFacade.MergePatientNotifications(page).Single().Item.Count);
            Assert.Equal(3, NotificationsFacade.MergePatientNotifications(NotificationsFacade.GetNotificationsByPatient(patientId, NotificationCategory.All).Select(n => n.Item).ToList()).Count);
            // Five notifications across both patients. The therapy counts per patient are 3 and 1.
            Assert.Equal(5, NotificationsFacade.GetNotificationsByUser(admin, NotificationCategory.All, PatientSearchType.AllPatients).Count);
            var counts = NotificationsFacade.GetNotificationCountsByUser(admin, PatientSearchType.AllPatients, NotificationCategory.Therapy, 1, 10, "Created", "ASC", out pageCount);
            Assert.Equal(new[] { 3, 1 }, counts.OrderByDescending(c => c.Item.Count).Select(c => c.Item.Count));
            Assert.Equal(3, NotificationsFacade.GetPriorityItemsByUser(admin, NotificationCategory.Therapy, PatientSearchType.AllPatients).Count(i => i.Patient.PatientID == patientId));

            var first = NotificationsFacade.GetNotificationsByPatient(patientId, NotificationCategory.Compliance).Single().Item;
            NotificationsFacade.AcknowledgeNotifications(new List<int> { first.NotificationId });
            // After one compliance notification and the other patient's therapy item are
            // acknowledged, the user's list drops from five to three.
            NotificationsFacade.MarkAsAcknowledged(NotificationsFacade.GetPriorityItemsByUser(admin, NotificationCategory.Therapy, PatientSearchType.AllPatients).Where(i => i.Patient.PatientID == otherPatient).ToList());
            Assert.Equal(3, NotificationsFacade.GetNotificationsByUser(admin, NotificationCategory.All, PatientSearchType.AllPatients).Count);
            // Deleting the therapy category and the compliance notification by id leaves the
            // patient with none.
            NotificationsFacade.DeleteNotificationsByPatient(patientId, NotificationCategory.Therapy);
            NotificationsFacade.DeleteNotifications(new List<int> { first.NotificationId });
            Assert.Empty(NotificationsFacade.GetNotificationsByPatient(patientId, NotificationCategory.All));

            // the notification of another company's patient is left out and left alone; a physician user may only view
            var otherNote = new List<int> { NotificationsFacade.GetNotificationsByPatient(otherPatient, NotificationCategory.All).Single().Item.NotificationId };
            // The administrator of company 1 belongs to another company. Reads of the other
            // patient return nothing, and the two delete calls return without error; the view
            // check at the end still finds the notification.
            DatabaseFixture.SignInAsAdmin();
            Assert.Empty(NotificationsFacade.GetNotificationsByPatient(otherPatient, NotificationCategory.All));
            NotificationsFacade.DeleteNotifications(otherNote);
            NotificationsFacade.DeleteNotificationsByPatient(otherPatient, NotificationCategory.All);
            // A physician in the test's company, office 1, is expected to be refused
            // acknowledgement and given View access only.
            SecurityFacade.Authenticate(DatabaseFixture.AddUser("Doctor#2026", EncoreRoleType.Physician, companyId, 1), "Doctor#2026");
            Assert.Throws<Exception.SecurityException>(() => NotificationsFacade.AcknowledgeNotifications(otherNote));
            Assert.Equal(AccessLevelTypes.View, NotificationsFacade.GetNotificationsByPatient(otherPatient, NotificationCategory.All).Single().AccessLevel);
        }

        [Fact]
        public void MyDayCountsListsAndActsOnTheUsersItems()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            int secondId = DatabaseFixture.AddPatient().PatientID;
            Assert.True(RemindersFacade.SaveReminder(NewReminder(patientId, "Follow up", SecurityFacade.CurrentIdentity.UserId)).IsValid);
            NotificationsFacade.GenerateNotifications(companyId, patientId, NotificationEvent.HighLeak | NotificationEvent.ComplianceNotMet, null, TransportTypes.Modem);
            NotificationsFacade.GenerateNotifications(companyId, secondId, NotificationEvent.HighAHI, null, TransportTypes.Modem);
            // The order of this list sets the order of the per-item totals checked below.
            var all = new List<MyDayNavItemType> { MyDayNavItemType.Reminders, MyDayNavItemType.Compliance, MyDayNavItemType.Therapy };

            var nav = MyDayManagementFacade.GetNavigationDataSource(PatientSearchType.AllPatients, Status.Open);
            // One reminder, one compliance item and two therapy items. The navigation holds a
            // fourth entry, whose count is 0.
            Assert.Equal(new[] { 1, 1, 2, 0 }, nav.Select(n => n.Count));
            int count;
            // Page 1 of size 3 sorted by Text ascending holds three of the four items. "High leak
            // by Modem" falls onto the next page, while count still reports all four.
            var items = MyDayManagementFacade.GetCompanyItems(all, PatientSearchType.AllPatients, Status.Open, 1033, 1, 3, "Text", "ASC", out count);
            Assert.Equal(4, count);
            Assert.Equal(new[] { "Compliance not met by Modem", "Follow up", "High AHI by Modem" }, items.Select(i => i.Text));
            // The reminder's due date is rendered as M/d/yyyy text.
            Assert.Equal(DateTime.Today.AddDays(3).ToString("M/d/yyyy"), items[1].DateText);
            // Sorting by NotificationCount descending puts the patient with two notifications
            // ahead of the one with one.
            var patients = MyDayManagementFacade.GetPatientList(all, PatientSearchType.AllPatients, Status.Open, 1, 10, "NotificationCount", "DESC", out count);
            Assert.Equal(new[] { patientId, secondId }, patients.Select(p => p.PatientID));
            Assert.Equal(1, patients[0].ReminderCount);
            Assert.Equal(new[] { 1, 1, 1 }, MyDayManagementFacade.GetDetailTotals(all, Status.Open, patientId).Select(t => t.Count));
            Assert.Equal("Follow up", MyDayManagementFacade.GetRemindersDetail(Status.Open, patientId).Single().Text);
            Assert.Equal("High leak by Modem", MyDayManagementFacade.GetNotificationsDetail(MyDayNavItemType.Therapy, Status.Open, patientId).Single().Message);

            // Acknowledging by patient closes the reminder as well as the notifications, so each
            // open total moves to closed.
            MyDayManagementFacade.AcknowledgeByPatient(all, Status.Open, patientId);
            Assert.Equal(new[] { 0, 0, 0 }, MyDayManagementFacade.GetDetailTotals(all, Status.Open, patientId).Select(t => t.Count));
            Assert.Equal(new[] { 1, 1, 1 }, MyDayManagementFacade.GetDetailTotals(all, Status.Closed, patientId).Select(t => t.Count));
            // Status.All deletes both open and closed items.
            MyDayManagementFacade.DeleteByPatient(all, Status.All, patientId);
            Assert.Equal(new[] { 0, 0, 0 }, MyDayManagementFacade.GetDetailTotals(all, Status.All, patientId).Select(t => t.Count));

            // a clinical assistant may only view notifications
            SecurityFacade.Authenticate(DatabaseFixture.AddUser("Assist#2026", EncoreRoleType.ClinicalAssistant, companyId, SecurityFacade.CurrentIdentity.OfficeId), "Assist#2026");
            // The clinical assistant's delete returns without error but removes nothing, as the
            // following Single() shows.
            MyDayManagementFacade.DeleteByPatient(all, Status.All, secondId);
            Assert.Single(MyDayManagementFacade.GetNotificationsDetail(MyDayNavItemType.Therapy, Status.Open, secondId));
        }

        [Fact]
        public void CustomQuestionnaireTemplatesAreSavedAndActivated()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            CustomQuestionnaire template = new CustomQuestionnaire { Name = "Mask comfort" };
            // Questions are saved in reverse of their Order values. Saving sets
            // QuestionnaireTemplateID on the passed template, and the later calls use that id.
            CustomQuestionnaireManagementFacade.SaveQuestionnaireTemplate(template, new List<CustomQuestion>
            {
                new CustomQuestion { Text = "Does the mask leak?", Order = 2 }, new CustomQuestion { Text = "Is the mask comfortable?", Order = 1 }
            });

            Assert.Equal("Mask comfort", CustomQuestionnaireManagementFacade.GetQuestionnaireTemplates().Single().Name);
            // Questions read back sorted by Order, not by insertion.
            Assert.Equal(new[] { "Is the mask comfortable?", "Does the mask leak?" },
                CustomQuestionnaireManagementFacade.GetTemplateQuestions(template.QuestionnaireTemplateID).Select(q => q.Text));
            Assert.Single(CustomQuestionnaireManagementFacade.GetActiveTemplates(patientId));
            // Deactivating hides the template from the patient's active list, but the template
            // list still returns it with Active false.
            CustomQuestionnaireManagementFacade.UpdateQuestionnaireTemplateStatus(template.QuestionnaireTemplateID, false);
            Assert.Empty(CustomQuestionnaireManagementFacade.GetActiveTemplates(patientId));
            Assert.False(CustomQuestionnaireManagementFacade.GetQuestionnaireTemplates().Single().Active);
        }
    }
}
