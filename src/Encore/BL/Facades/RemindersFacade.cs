using System.Collections.Generic;
using System.Reflection;
using System.Security;
using Encore.Auditor;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Facades
{
    /// <summary>
    /// Static entry point for reminders: checks an authorization context, delegates to
    /// ReminderFacade and writes audit entries for changes.
    /// </summary>
    public class RemindersFacade
    {
        #region fields

        /// <summary>
        /// Static fields are initialized once per type, so every call shares this one
        /// ReminderFacade and these data-access objects.
        /// </summary>
        private static ReminderFacade _remindersBO = ReminderFacade.Factory();

        private static IPatientDataAccess _patientDataAccess =
            (IPatientDataAccess) DIContext.GetObject("PatientDataAccess");
        private static IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess) DIContext.GetObject("OfficeDataAccess");

        #endregion fields

        #region Business Methods

        /// <summary>
        /// Gets Reminders that should be shown for the user specified.
        /// </summary>
        /// <remarks>
        /// Authorization Context 'MyDay.Reminders'
        /// </remarks>
        /// <param name="username">Username of user.</param>
        /// <param name="statusFilter">Reminder Status Filter</param>
        /// <param name="patientGroupFilter">Patient Search Type Filter</param>
        public static IList<Reminder> GetRemindersByUser(string username,
            Status statusFilter, PatientSearchType patientGroupFilter)
        {
            // Authorization is checked before any data is read; a denied caller gets a
            // SecurityException, not an empty list.
            if (!SecurityFacade.IsAuthorized("MyDay.Reminders"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            IList<AccessLevelCarrier<Reminder>> reminders = _remindersBO.GetRemindersByUser(username, statusFilter,
                patientGroupFilter);

            // Drops the view-only reminders and keeps only those assigned to the user or the
            // user's roles, or written by the user.
            return ReminderFacade.FilterRemindersWithAccessLevels(reminders, AccessLevelTypes.Delete);
        }

        /// <summary>
        /// Get a list of the reminders for a given patient ID.
        /// </summary>
        /// <remarks>
        /// Authorization Context 'PatientDetail.Reminders'
        /// </remarks>
        /// <param name="patientID">The ID of the patient.</param>
        /// <param name="statusFilter">Filters reminders by status.</param>
        /// <returns>A list of Reminders.</returns>
        public static IList<Reminder> GetRemindersByPatient(int patientID, Status statusFilter)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Reminders"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // No access-level filtering here; the patient's reminders are returned as read.
            return _remindersBO.GetRemindersByPatient(patientID, statusFilter);
        }

        /// <summary>
        /// Update a reminder based on the details in the given reminder container.
        /// </summary>
        /// <remarks>
        /// Authorization Context 'PatientDetail.Reminders'
        /// </remarks>
        /// <param name="reminder">A reminder datacontainer.</param>
        /// <returns>ValidationResults detailing any business rule violations.</returns>
        public static ValidationResults UpdateReminder(Reminder reminder)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Reminders"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // Audited only when the update passed validation; rejected updates leave no audit
            // entry.
            ValidationResults validationResults = _remindersBO.UpdateReminder(reminder);

            // If info is valid - log the entry
            if (validationResults.IsValid)
            {
                // Company and office are looked up from the patient at audit time, which costs two
                // reads per audit entry.
                int companyID = GetCompanyIDByPatientID(reminder.Patient.PatientID);
                int officeID = GetOfficeIDByPatientID(reminder.Patient.PatientID);

                AuditBL.LogAudit(UserAction.RemainderUpdated, companyID, officeID, 0,
                    reminder.Patient.PatientID, "Updated ReminderID: " + reminder.ReminderId);
            }

            return validationResults;
        }


        /// <summary>
        /// Sets the deleted flag of a reminder to True
        /// </summary>
        /// <remarks>
        /// Authorization Context 'PatientDetail.Reminders'
        /// </remarks>
        /// <param name="reminders">A IList of type Reminder.</param>
        public static void MarkAsDeleted(IList<Reminder> reminders)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Reminders"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // The ids are gathered first so the delete is one call. The audits come after it, so
            // if the delete throws, nothing is audited. An empty list still reaches the delete and
            // writes no audit entry.
            var reminderIDList = new List<int>(reminders.Count);

            foreach (Reminder reminder in reminders)
                reminderIDList.Add(reminder.ReminderId);

            _remindersBO.DeleteReminders(reminderIDList);

            // One audit entry per reminder, each with its own company and office lookups.
            foreach (Reminder reminder in reminders)
            {
                // Audits deletion of reminders
                AuditBL.LogAudit(
                    UserAction.RemainderDeleted, GetCompanyIDByPatientID(reminder.Patient.PatientID),
                    GetOfficeIDByPatientID(reminder.Patient.PatientID), 0, reminder.Patient.PatientID,
                    string.Empty);
            }
        }

        /// <summary>
        /// Update multiple reminders based on the respective reminder details in the given list of reminders.
        /// </summary>
        /// <remarks>
        /// Authorization Context 'PatientDetail.Reminders.Edit'
        /// </remarks>
        /// <param name="reminders">A list of reminder containers.</param>
        public static void MarkAsCompleted(IList<Reminder> reminders)
        {
            // Completion is gated by a different context from update and delete.
            if (!SecurityFacade.IsAuthorized("PatientDetail.Reminders.Edit"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            var reminderIDList = new List<int>(reminders.Count);

            foreach (Reminder reminder in reminders)
                reminderIDList.Add(reminder.ReminderId);

            _remindersBO.CompleteReminders(reminderIDList);

            foreach (Reminder reminder in reminders)
            {
                // Audits completion of reminders
                AuditBL.LogAudit(
                    UserAction.RemainderCompleted, GetCompanyIDByPatientID(reminder.Patient.PatientID),
                    GetOfficeIDByPatientID(reminder.Patient.PatientID), 0, reminder.Patient.PatientID,
                    string.Empty);
            }
        }

        static int GetCompanyIDByPatientID(int patientID)
        {
            return _patientDataAccess.GetPatientCompanyId(patientID);
        }

        static int GetOfficeIDByPatientID(int patientID)
        {
            // The patient id is passed as the person id.
            return _officeDataAccess.GetOfficeIdByPersonId(patientID);
        }

        /// <summary>
        /// Create a reminder and assign it to one or more users and/or roles;
        /// </summary>
        /// <remarks>
        /// Authorization Context 'PatientDetail.Reminders'
        /// </remarks>
        public static ValidationResults SaveReminder(Reminder reminder)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Reminders"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // Save sets CreatedBy to the signed-in user before inserting; only a successful save
            // is audited.
            ValidationResults validationResults = _remindersBO.Save(reminder);

            if (validationResults.IsValid)
            {
                // Audits creation of reminders
                AuditBL.LogAudit(
                    UserAction.RemainderCreated, GetCompanyIDByPatientID(reminder.Patient.PatientID),
                    GetOfficeIDByPatientID(reminder.Patient.PatientID), 0,
                    reminder.Patient.PatientID, string.Empty);
            }

            return validationResults;
        }

        #endregion Business Methods
    }
}
