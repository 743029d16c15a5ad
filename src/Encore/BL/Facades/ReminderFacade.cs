using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Facades
{
    /// <summary>
    /// The business object of reminders. A user may delete (and so do all with) the reminders assigned to the
    /// user or one of the user's roles, or that the user wrote; the other reminders of the patients the user
    /// sees the user may only view.
    /// </summary>
    public class ReminderFacade
    {
        /// <summary>
        /// Resolved from the DI container by name each time a ReminderFacade is built, so every
        /// instance gets whatever object "ReminderDataAccess" maps to at that moment.
        /// </summary>
        private readonly IReminderDataAccess _reminderDataAccess = (IReminderDataAccess)DIContext.GetObject("ReminderDataAccess");

        /// <summary>
        /// Fetched from the factory on every access and never cached, so each call sees the
        /// security instance that is current then.
        /// </summary>
        private static SecurityBase Security
        {
            get { return SecurityFactory.GetSecurityBaseInstance(); }
        }

        public static ReminderFacade Factory()
        {
            return new ReminderFacade();
        }

        /// <summary>The reminders of the patients the user sees under the filter, with what the user may do with each.</summary>
        public IList<AccessLevelCarrier<Reminder>> GetRemindersByUser(string username, Status statusFilter, PatientSearchType patientGroupFilter)
        {
            // Both lookups go through the container separately; the identity supplies the user id
            // and the roles supply the role check below.
            EncoreIdentity user = ((IUserDataAccess)DIContext.GetObject("UserDataAccess")).GetIdentity(username);
            IList<EncoreRoleType> roles = ((IUserDataAccess)DIContext.GetObject("UserDataAccess")).GetUserRoles(username);
            // A reminder is Delete when any one of three holds: the user's id is assigned, one of
            // the user's roles is assigned, or the user wrote it (name compared ignoring case).
            // Every other reminder is View.
            return _reminderDataAccess.GetReminders(null, username, patientGroupFilter, statusFilter)
                .Select(r => new AccessLevelCarrier<Reminder>(r,
                    r.AssignedUserIds.Contains(user.UserId) || r.AssignedRoles.Any(roles.Contains) || string.Equals(r.CreatedBy, username, StringComparison.OrdinalIgnoreCase)
                        ? AccessLevelTypes.Delete : AccessLevelTypes.View))
                .ToList();
        }

        /// <summary>The reminders whose access level is at least the one given.</summary>
        public static IList<Reminder> FilterRemindersWithAccessLevels(IList<AccessLevelCarrier<Reminder>> reminders, AccessLevelTypes accessLevel)
        {
            // Compares the enum's underlying values, so the result depends on AccessLevelTypes
            // being ordered by privilege.
            return reminders.Where(r => r.AccessLevel >= accessLevel).Select(r => r.Item).ToList();
        }

        public IList<Reminder> GetRemindersByPatient(int patientID, Status statusFilter)
        {
            // Reads under the signed-in user's name with no patient-group narrowing, and applies
            // no per-reminder access level.
            return _reminderDataAccess.GetReminders(patientID, Security.CurrentIdentity.Name, PatientSearchType.AllPatients, statusFilter);
        }

        /// <summary>Stores a new reminder of the signed-in user when it keeps the rules.</summary>
        public ValidationResults Save(Reminder reminder)
        {
            ValidationResults results = Validate(reminder);
            if (results.IsValid)
            {
                // Set only after validation passes, overwriting any creator sent in, so the writer
                // is always the signed-in user.
                reminder.CreatedBy = Security.CurrentIdentity.Name;
                _reminderDataAccess.InsertReminder(reminder);
            }
            return results;
        }

        /// <summary>Stores the changes of a reminder when they keep the rules.</summary>
        public ValidationResults UpdateReminder(Reminder reminder)
        {
            ValidationResults results = Validate(reminder);
            if (results.IsValid)
            {
                // CreatedBy is left as the container holds it.
                _reminderDataAccess.UpdateReminder(reminder);
            }
            return results;
        }

        public void CompleteReminders(IList<int> reminderIds)
        {
            _reminderDataAccess.CompleteReminders(reminderIds);
        }

        public void DeleteReminders(IList<int> reminderIds)
        {
            _reminderDataAccess.DeleteReminders(reminderIds);
        }

        /// <summary>
        /// The rules of a reminder: a text, a due date, a patient of the signed-in user's company, and at least
        /// one assignee, each assigned user of that company.
        /// </summary>
        private ValidationResults Validate(Reminder reminder)
        {
            // Every check runs even after one fails, so the caller gets all the failures at once.
            ValidationResults results = new ValidationResults();
            // Read once so the patient and user checks compare against the same company.
            int companyId = Security.CurrentUserCompanyID;
            if (string.IsNullOrWhiteSpace(reminder.Text))
            {
                results.AddResult(new ValidationResult("errReminderTextRequired", reminder, "errReminderTextRequired", null, null));
            }
            // DateTime.MinValue is default(DateTime), so a due date that was never set fails here.
            if (reminder.DueDate == DateTime.MinValue)
            {
                results.AddResult(new ValidationResult("errReminderDueDateRequired", reminder, "errReminderDueDateRequired", null, null));
            }
            // Requires reminder.Patient to be non-null.
            if (((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientCompanyId(reminder.Patient.PatientID) != companyId)
            {
                results.AddResult(new ValidationResult("errReminderPatientInvalid", reminder, "errReminderPatientInvalid", null, null));
            }
            // Either list may be empty, but not both.
            if (reminder.AssignedUserIds.Count == 0 && reminder.AssignedRoles.Count == 0)
            {
                results.AddResult(new ValidationResult("errReminderAssigneeRequired", reminder, "errReminderAssigneeRequired", null, null));
            }
            IUserDataAccess users = (IUserDataAccess)DIContext.GetObject("UserDataAccess");
            // Any stops at the first bad user and adds one result however many fail. A user
            // without a profile counts as invalid. Assigned roles get no company check.
            if (reminder.AssignedUserIds.Any(id => { var profile = users.GetProfile(id); return profile == null || profile.WhoAmI.PersonsOffice.CompanyId != companyId; }))
            {
                results.AddResult(new ValidationResult("errReminderUserInvalid", reminder, "errReminderUserInvalid", null, null));
            }
            return results;
        }
    }
}
