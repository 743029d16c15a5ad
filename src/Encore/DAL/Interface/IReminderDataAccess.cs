using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Communications;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Reminders of patients with their assignments, completed and deleted in batches by id.
    /// </summary>
    public interface IReminderDataAccess
    {
        /// <summary>Stores a new reminder with its assignments and sets its id.</summary>
        void InsertReminder(Reminder reminder);

        /// <summary>Stores the text, due date and assignments of a reminder.</summary>
        void UpdateReminder(Reminder reminder);

        /// <summary>
        /// The reminders that are not deleted, of one patient or of the patients the user sees in the scope,
        /// in the state asked for (Open: not completed), by due date.
        /// </summary>
        IList<Reminder> GetReminders(int? patientId, string userName, PatientSearchType scope, Status status);

        /// <summary>
        /// Completed reminders drop out of the Open state in GetReminders.
        /// </summary>
        void CompleteReminders(IList<int> reminderIds);

        /// <summary>
        /// Deleted reminders drop out of GetReminders in every state.
        /// </summary>
        void DeleteReminders(IList<int> reminderIds);
    }
}
