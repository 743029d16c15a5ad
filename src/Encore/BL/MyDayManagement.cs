/*
 * Gathers a user's My Day items and shapes them for display or action. GetItems pulls reminders
 * through ReminderFacade and notifications from the notification data access, keeps only those at
 * Delete level, and flattens both into MyDayCompanyItem rows. The public methods then count those
 * rows by kind, sort and page them, group them by patient, or complete, acknowledge or delete
 * them. Each public call rebuilds the rows from scratch, and nothing is cached between calls.
 * Every kind other than Reminders is cast to NotificationCategory by its numeric value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.BL.Facades;
using Encore.BL.Interface.Notification;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Encore.DI;

namespace Encore.BL
{
    /// <summary>
    /// My Day: the open reminders a user may act on and the notifications of the patients the user sees,
    /// by kind (reminders, and each notification category) and by patient.
    /// </summary>
    public class MyDayManagement
    {
        /// <summary>
        /// One shared instance; the class has no instance fields, so sharing it carries no state
        /// between callers.
        /// </summary>
        private static readonly MyDayManagement _instance = new MyDayManagement();

        public static MyDayManagement GetInstance()
        {
            return _instance;
        }

        #region Items

        /// <summary>The reminders and notifications of the kinds asked for, as My Day lists them.</summary>
        private static List<MyDayCompanyItem> GetItems(IEnumerable<MyDayNavItemType> itemTypes, PatientSearchType searchType, EncorePrincipal principal,
            Status status, int? patientId)
        {
            string userName = principal.EncoreIdentity.Name;
            var items = new List<MyDayCompanyItem>();
            // Distinct keeps a kind that is asked for twice from being gathered twice, which would
            // double its counts and ids.
            foreach (MyDayNavItemType itemType in itemTypes.Distinct())
            {
                if (itemType == MyDayNavItemType.Reminders)
                {
                    // Only Delete-level reminders are kept: those assigned to the user or one of
                    // the user's roles, or written by the user. A null patientId keeps every
                    // patient; otherwise the filter runs after all of the user's reminders are
                    // fetched.
                    items.AddRange(ReminderFacade.FilterRemindersWithAccessLevels(
                            ReminderFacade.Factory().GetRemindersByUser(userName, status, searchType), AccessLevelTypes.Delete)
                        .Where(r => patientId == null || r.Patient.PatientID == patientId)
                        .Select(r => new MyDayCompanyItem
                        {
                            ItemType = itemType, ItemId = r.ReminderId, PatientID = r.Patient.PatientID,
                            PatientName = r.Patient.FirstName + " " + r.Patient.LastName, Text = r.Text, Date = r.DueDate
                        }));
                }
                else
                {
                    INotifications notifications = (INotifications)DIContext.GetObject("Notifications");
                    // Carry gives each notification the level None.
                    // ProcessNotificationsWithAccessLevels then sets the user's real level and
                    // drops those the user may not see, and only Delete-level ones stay. Unlike
                    // reminders, patientId goes straight to the data access here.
                    items.AddRange(notifications.ProcessNotificationsWithAccessLevels(
                            Carry(((DAL.Interface.INotificationDataAccess)DIContext.GetObject("NotificationDataAccess"))
                                .GetPatientNotifications(patientId, userName, searchType, (NotificationCategory)itemType, status)))
                        .Where(n => n.AccessLevel == AccessLevelTypes.Delete).Select(n => new MyDayCompanyItem
                        {
                            ItemType = itemType, ItemId = n.Item.NotificationId, PatientID = n.Item.PatientId,
                            PatientName = n.Item.PatientName, Text = n.Item.Message, Date = n.Item.Created
                        }));
                }
            }
            return items;
        }

        /// <summary>
        /// Wraps each notification at level None as the starting point for access-level processing.
        /// </summary>
        private static IList<AccessLevelCarrier<PatientNotification>> Carry(IEnumerable<PatientNotification> notes)
        {
            return notes.Select(n => new AccessLevelCarrier<PatientNotification>(n, AccessLevelTypes.None)).ToList();
        }

        /// <summary>
        /// Sorts ascending unless sortOrder is "DESC" in any letter case, so null or any other text
        /// also sorts ascending.
        /// </summary>
        private static List<T> Page<T>(IEnumerable<T> items, Func<T, object> key, string sortOrder, int page, int pageSize, out int recordCount)
        {
            List<T> all = (string.Equals(sortOrder, "DESC", StringComparison.OrdinalIgnoreCase) ? items.OrderByDescending(key) : items.OrderBy(key)).ToList();
            // recordCount is the total before paging, so callers can work out the number of pages.
            recordCount = all.Count;
            // With 23 items, pageSize 10 and page 3, this skips 20 and takes the last 3. A page
            // below 1 gives a negative skip, which skips nothing and returns the first page.
            return all.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }

        #endregion

        /// <summary>Each kind of item with how many there are.</summary>
        public IList<MyDayNavDataItem> CreateNavigationDataSource(PatientSearchType searchType, EncorePrincipal principal, Status status)
        {
            // All kinds, no patient filter. Counts come from iterating the enum values, so a kind
            // with no items still appears with 0.
            List<MyDayCompanyItem> items = GetItems(Enum.GetValues(typeof(MyDayNavItemType)).Cast<MyDayNavItemType>(), searchType, principal, status, null);
            return Enum.GetValues(typeof(MyDayNavItemType)).Cast<MyDayNavItemType>()
                .Select(t => new MyDayNavDataItem { ItemType = t, Count = items.Count(i => i.ItemType == t) }).ToList();
        }

        /// <summary>One page (1 = first) of the items sorted by Date, PatientName or Text, dated in the culture asked for.</summary>
        public IList<MyDayCompanyItem> GetCompanyItems(IList<MyDayNavItemType> itemTypes, PatientSearchType st, EncorePrincipal principal, Status status,
            int cultureLCID, int page, int pageSize, string orderBy, string sortOrder, out int recordCount)
        {
            CultureInfo culture = new CultureInfo(cultureLCID);
            List<MyDayCompanyItem> items = GetItems(itemTypes, st, principal, status, null);
            // Every item gets its short date ("d") text before paging, not just the items on the
            // returned page.
            items.ForEach(i => i.DateText = i.Date.ToString("d", culture));
            // The match is case-sensitive, and any orderBy other than "PatientName" or "Text"
            // sorts by Date.
            Func<MyDayCompanyItem, object> key = orderBy == "PatientName" ? i => i.PatientName : orderBy == "Text" ? i => i.Text : (Func<MyDayCompanyItem, object>)(i => i.Date);
            return Page(items, key, sortOrder, page, pageSize, out recordCount);
        }

        /// <summary>One page of the patients with items, with their counts, sorted by LastName, ReminderCount or NotificationCount.</summary>
        public IList<MyDayPatientInfo> GetPatientList(IList<MyDayNavItemType> itemTypes, PatientSearchType st, EncorePrincipal principal, Status status,
            int page, int pageSize, string orderBy, string sortOrder, out int recordCount)
        {
            // Groups the items by patient and looks up demographics once per patient with items.
            // The lookups run while Page sorts, so they cover all such patients, not only the page
            // shown.
            var patients = GetItems(itemTypes, st, principal, status, null).GroupBy(i => i.PatientID).Select(g =>
            {
                var patient = ((DAL.Interface.IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientDemographics(g.Key);
                return new MyDayPatientInfo
                {
                    PatientID = g.Key, FirstName = patient.FirstName, LastName = patient.LastName,
                    ReminderCount = g.Count(i => i.ItemType == MyDayNavItemType.Reminders),
                    NotificationCount = g.Count(i => i.ItemType != MyDayNavItemType.Reminders)
                };
            });
            // Any orderBy other than "ReminderCount" or "NotificationCount" sorts by LastName.
            Func<MyDayPatientInfo, object> key = orderBy == "ReminderCount" ? p => p.ReminderCount
                : orderBy == "NotificationCount" ? p => p.NotificationCount : (Func<MyDayPatientInfo, object>)(p => p.LastName);
            return Page(patients, key, sortOrder, page, pageSize, out recordCount);
        }

        /// <summary>How many items of each kind asked for the patient has.</summary>
        public IList<MyDayItemDetailCount> GetDetailTotals(IList<MyDayNavItemType> itemTypes, Status status, EncorePrincipal principal, int patientID)
        {
            // Uses the AllPatients scope with this patientID, so the patient's items are counted
            // whatever group filter the caller uses elsewhere.
            List<MyDayCompanyItem> items = GetItems(itemTypes, PatientSearchType.AllPatients, principal, status, patientID);
            // Each distinct kind asked for gets one row, with 0 when the patient has none.
            return itemTypes.Distinct().Select(t => new MyDayItemDetailCount { ItemType = t, Count = items.Count(i => i.ItemType == t) }).ToList();
        }

        /// <summary>The reminders of the patient the user may act on.</summary>
        public IList<Reminder> GetRemindersDetail(Status status, EncorePrincipal principal, int patientID)
        {
            // Fetches all the user's Delete-level reminders across AllPatients, then keeps this
            // patient's.
            return ReminderFacade.FilterRemindersWithAccessLevels(
                    ReminderFacade.Factory().GetRemindersByUser(principal.EncoreIdentity.Name, status, PatientSearchType.AllPatients), AccessLevelTypes.Delete)
                .Where(r => r.Patient.PatientID == patientID).ToList();
        }

        public IList<PatientNotification> GetNotificationsDetail(MyDayNavItemType navType, Status status, EncorePrincipal principal, int patientID)
        {
            // Returns the notifications as the data access gives them, without the access-level
            // processing that GetItems applies.
            return ((DAL.Interface.INotificationDataAccess)DIContext.GetObject("NotificationDataAccess"))
                .GetPatientNotifications(patientID, principal.EncoreIdentity.Name, PatientSearchType.AllPatients, (NotificationCategory)navType, status);
        }

        /// <summary>Completes the patient's reminders and acknowledges its notifications of the kinds asked for.</summary>
        public void AcknowledgeByPatient(IList<MyDayNavItemType> itemTypes, Status status, EncorePrincipal principal, int patientID)
        {
            // Going through GetItems limits the action to items at Delete level. Reminder ids are
            // completed and all other ids acknowledged, and both calls run even when their list is
            // empty.
            List<MyDayCompanyItem> items = GetItems(itemTypes, PatientSearchType.AllPatients, principal, status, patientID);
            ReminderFacade.Factory().CompleteReminders(items.Where(i => i.ItemType == MyDayNavItemType.Reminders).Select(i => i.ItemId).ToList());
            ((INotifications)DIContext.GetObject("Notifications")).AcknowledgeNotifications(items.Where(i => i.ItemType != MyDayNavItemType.Reminders).Select(i => i.ItemId).ToList());
        }

        /// <summary>Deletes the patient's reminders and notifications of the kinds asked for.</summary>
        public void DeleteByPatient(IList<MyDayNavItemType> itemTypes, Status status, EncorePrincipal principal, int patientID)
        {
            // Uses the same selection as AcknowledgeByPatient: only Delete-level items of the
            // kinds asked for, split into reminder ids and notification ids.
            List<MyDayCompanyItem> items = GetItems(itemTypes, PatientSearchType.AllPatients, principal, status, patientID);
            ReminderFacade.Factory().DeleteReminders(items.Where(i => i.ItemType == MyDayNavItemType.Reminders).Select(i => i.ItemId).ToList());
            ((INotifications)DIContext.GetObject("Notifications")).DeleteNotifications(items.Where(i => i.ItemType != MyDayNavItemType.Reminders).Select(i => i.ItemId).ToList());
        }
    }
}
