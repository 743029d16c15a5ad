/*
 * Reads, filters, pages, acknowledges, deletes and creates patient, company and physician
 * notifications over a notification data-access object resolved from the DI context. Patient
 * notifications read from the store are wrapped in carriers whose access level starts at None.
 * ProcessNotificationsWithAccessLevels then keeps only those of patients in the signed-in
 * identity's company, granting Delete or View according to the MyDay.Attention.Edit permission,
 * and paging and per-patient counting run on that filtered list. Acknowledge and delete calls
 * demand the same permission before reaching the store. Generating turns a flag set of events into
 * stored notifications through the fixed event table, consuming a per-patient flag that gates the
 * compliance-achieved message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.BL.Interface.Notification;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Security;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.BL.Notification
{
    /// <summary>
    /// The business object of notifications. A user may see the notifications of the company's patients;
    /// a user who holds MyDay.Attention.Edit may also acknowledge and delete them.
    /// </summary>
    public class Notifications : INotifications
    {
        #region Fields

        /// <summary>The events that make patient notifications: category, message and whether they ask for attention.</summary>
        private static readonly Dictionary<NotificationEvent, Tuple<NotificationCategory, string, bool>> _patientEvents =
            new Dictionary<NotificationEvent, Tuple<NotificationCategory, string, bool>>
            {
                { NotificationEvent.ComplianceNotMet, Tuple.Create(NotificationCategory.Compliance, "Compliance not met", true) },
                { NotificationEvent.ComplianceAchieved, Tuple.Create(NotificationCategory.Compliance, "Compliance achieved", false) },
                { NotificationEvent.HighLeak, Tuple.Create(NotificationCategory.Therapy, "High leak", true) },
                { NotificationEvent.HighAHI, Tuple.Create(NotificationCategory.Therapy, "High AHI", true) },
                { NotificationEvent.TherapyDataReceived, Tuple.Create(NotificationCategory.Therapy, "Therapy data received", false) },
                { NotificationEvent.QuestionnaireDue, Tuple.Create(NotificationCategory.Questionnaire, "Questionnaire due", false) }
            };

        /// <summary>
        /// Resolved once per instance when the object is constructed; every read, acknowledge,
        /// delete and insert below goes through it.
        /// </summary>
        private readonly INotificationDataAccess _notificationDataAccess = (INotificationDataAccess)DIContext.GetObject("NotificationDataAccess");

        /// <summary>
        /// Read anew on each access, so the company check in ProcessNotificationsWithAccessLevels
        /// queries the security instance once per note; it may be null, in which case every note is
        /// dropped.
        /// </summary>
        private static EncoreIdentity Identity
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentIdentity; }
        }

        #endregion

        #region Reading

        /// <summary>
        /// Asks the store for all statuses of all patient groups with no user filter, then drops
        /// notes of patients outside the signed-in identity's company.
        /// </summary>
        public IList<AccessLevelCarrier<PatientNotification>> GetNotificationsByPatient(int patientId, NotificationCategory notificationCategory)
        {
            return ProcessNotificationsWithAccessLevels(Carry(_notificationDataAccess.GetPatientNotifications(patientId, null, PatientSearchType.AllPatients,
                notificationCategory, Status.All)));
        }

        /// <summary>
        /// Same filtered list as the overload above, sorted and cut to one page; pageCount counts
        /// pages of the whole filtered list.
        /// </summary>
        public IList<AccessLevelCarrier<PatientNotification>> GetNotificationsByPatient(int patientId, NotificationCategory notificationCategory,
            int page, int resultsPerPage, string orderBy, string sortOrder, out int pageCount)
        {
            return Page(GetNotificationsByPatient(patientId, notificationCategory), page, resultsPerPage, orderBy, sortOrder, out pageCount);
        }

        /// <summary>
        /// Unlike the by-patient read, only open notifications are fetched, narrowed by user name
        /// and patient search type.
        /// </summary>
        public IList<AccessLevelCarrier<PatientNotification>> GetNotificationsByUser(string username, NotificationCategory notificationCategory, PatientSearchType sType)
        {
            return ProcessNotificationsWithAccessLevels(Carry(_notificationDataAccess.GetPatientNotifications(null, username, sType, notificationCategory, Status.Open)));
        }

        /// <summary>
        /// Collapses the user's open notes to one carrier per patient and category pair; tuples
        /// compare by value, so equal pairs share a group.
        /// </summary>
        public IList<AccessLevelCarrier<PatientNotification>> GetNotificationCountsByUser(string username, PatientSearchType sType, NotificationCategory notificationCategory,
            int page, int resultsPerPage, string orderBy, string sortOrder, out int pageCount)
        {
            var counted = GetNotificationsByUser(username, notificationCategory, sType)
                .GroupBy(c => Tuple.Create(c.Item.PatientId, c.Item.Category))
                .Select(g =>
                {
                    // Writes the group size into the first note itself, so that note object's
                    // Count is changed. For example, three open Therapy notes of patient 7 become
                    // one carrier whose Count is 3.
                    g.First().Item.Count = g.Count();
                    return g.First();
                }).ToList();
            return Page(counted, page, resultsPerPage, orderBy, sortOrder, out pageCount);
        }

        private static IList<AccessLevelCarrier<PatientNotification>> Page(IList<AccessLevelCarrier<PatientNotification>> notes, int page, int resultsPerPage,
            string orderBy, string sortOrder, out int pageCount)
        {
            // Category and Message sort by those fields; any other orderBy value, null included,
            // falls back to the creation time.
            Func<AccessLevelCarrier<PatientNotification>, object> key = orderBy == "Category" ? c => c.Item.Category
                : orderBy == "Message" ? c => c.Item.Message : (Func<AccessLevelCarrier<PatientNotification>, object>)(c => c.Item.Created);
            // Only "DESC", in any letter case, sorts descending; any other value sorts ascending.
            var sorted = string.Equals(sortOrder, "DESC", StringComparison.OrdinalIgnoreCase) ? notes.OrderByDescending(key) : notes.OrderBy(key);
            // Ceiling division: 45 notes at 20 per page give (45 + 19) / 20 = 3 pages.
            pageCount = (notes.Count + resultsPerPage - 1) / resultsPerPage;
            // Pages are 1-based: page 2 at 20 per page skips 20 and takes up to 20, and a page
            // past the end yields an empty list.
            return sorted.Skip((page - 1) * resultsPerPage).Take(resultsPerPage).ToList();
        }

        /// <summary>
        /// Wraps raw notes with access level None; ProcessNotificationsWithAccessLevels sets the
        /// real level afterwards.
        /// </summary>
        private static IList<AccessLevelCarrier<PatientNotification>> Carry(IEnumerable<PatientNotification> notes)
        {
            return notes.Select(n => new AccessLevelCarrier<PatientNotification>(n, AccessLevelTypes.None)).ToList();
        }

        public IList<PriorityItem> GetPriorityItemsByUser(string username, NotificationCategory notificationCategory, PatientSearchType patientGroup)
        {
            return _notificationDataAccess.GetPriorityItems(username, notificationCategory, patientGroup);
        }

        /// <summary>
        /// Filters, sorts and pages a company's modem notifications; totalNumberOfRecords is the
        /// filtered count before paging.
        /// </summary>
        public IList<CompanyNotification> GetModemNotificationsForCompanyByUser(string username, int companyID, int pageNumber, int pageSize,
            ModemNotificationSearchType searchType, object searchValue, FilterFunction dateSearchOperator, SortOrder sortOrder,
            ModemNotificationsSortColumn sortColumn, out int totalNumberOfRecords)
        {
            // a user sees the modem notifications of the own company only
            IEnumerable<CompanyNotification> found = ((IUserDataAccess)DIContext.GetObject("UserDataAccess")).GetCompanyIDByUsername(username) == companyID
                ? _notificationDataAccess.GetCompanyNotifications(companyID, NotificationType.Modem) : new List<CompanyNotification>();
            // The search value is turned into text with the invariant culture so that numbers
            // compare the same under any UI culture.
            string text = Convert.ToString(searchValue, CultureInfo.InvariantCulture) ?? string.Empty;
            // Search types without a case here leave the list unfiltered.
            switch (searchType)
            {
                case ModemNotificationSearchType.SerialNumber:
                    // Case-insensitive prefix match on the serial number; a null serial counts as
                    // empty, and empty text matches every record.
                    found = found.Where(n => (n.SerialNumber ?? string.Empty).StartsWith(text, StringComparison.OrdinalIgnoreCase));
                    break;
                case ModemNotificationSearchType.PatientName:
                    // Case-insensitive match anywhere in the patient name.
                    found = found.Where(n => (n.PatientName ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                    break;
                case ModemNotificationSearchType.Date:
                    // Only the calendar date is compared, so the time of day on either side is
                    // ignored; an unparsable string makes Convert throw.
                    DateTime date = Convert.ToDateTime(searchValue, CultureInfo.InvariantCulture).Date;
                    // Before and After compare strictly; any other operator means the same day.
                    found = found.Where(n => dateSearchOperator == FilterFunction.Before ? n.Created.Date < date
                        : dateSearchOperator == FilterFunction.After ? n.Created.Date > date : n.Created.Date == date);
                    break;
            }
            // Sorts by serial number or patient name when asked; any other column sorts by
            // creation time.
            Func<CompanyNotification, object> key = sortColumn == ModemNotificationsSortColumn.SerialNumber ? n => n.SerialNumber
                : sortColumn == ModemNotificationsSortColumn.PatientName ? n => n.PatientName : (Func<CompanyNotification, object>)(n => n.Created);
            // The list is materialized once, so the count and the page come from the same filtered
            // and sorted sequence.
            List<CompanyNotification> all = (sortOrder == SortOrder.Descending ? found.OrderByDescending(key) : found.OrderBy(key)).ToList();
            totalNumberOfRecords = all.Count;
            // pageNumber is 1-based, as in Page above.
            return all.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
        }

        /// <summary>
        /// Sets the level on every carrier in the given list, mutating them, then returns a new
        /// list without the None ones.
        /// </summary>
        public IList<AccessLevelCarrier<PatientNotification>> ProcessNotificationsWithAccessLevels(IList<AccessLevelCarrier<PatientNotification>> notes)
        {
            IPatientDataAccess patients = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            // Checked once for the whole list: holders of MyDay.Attention.Edit get Delete,
            // everyone else View.
            AccessLevelTypes granted = SecurityFactory.GetSecurityBaseInstance().IsAuthorized("MyDay.Attention.Edit") ? AccessLevelTypes.Delete : AccessLevelTypes.View;
            foreach (AccessLevelCarrier<PatientNotification> note in notes)
            {
                // One company lookup per note; notes of other companies, or any note when there is
                // no identity, get None.
                note.AccessLevel = Identity != null && patients.GetPatientCompanyId(note.Item.PatientId) == Identity.CompanyId ? granted : AccessLevelTypes.None;
            }
            return notes.Where(n => n.AccessLevel != AccessLevelTypes.None).ToList();
        }

        /// <summary>
        /// Keeps one note per patient, category and message: the newest by creation time, carrying
        /// the summed counts of its group.
        /// </summary>
        public IList<PatientNotification> MergePatientNotifications(IList<PatientNotification> notes)
        {
            return notes.GroupBy(n => Tuple.Create(n.PatientId, n.Category, n.Message))
                .Select(g =>
                {
                    // OrderByDescending is stable, so among notes with equal creation times the
                    // first in input order wins.
                    PatientNotification newest = g.OrderByDescending(n => n.Created).First();
                    // Mutates the kept note. For example, notes with counts 1 and 2 leave the
                    // newer one with Count 3.
                    newest.Count = g.Sum(n => n.Count);
                    return newest;
                }).ToList();
        }

        /// <summary>
        /// Merges the items, then keeps the original carriers whose item survived, preserving input
        /// order and each carrier's access level.
        /// </summary>
        public IList<AccessLevelCarrier<PatientNotification>> MergePatientNotifications(IList<AccessLevelCarrier<PatientNotification>> notes)
        {
            IList<PatientNotification> merged = MergePatientNotifications(notes.Select(n => n.Item).ToList());
            return notes.Where(n => merged.Contains(n.Item)).ToList();
        }

        #endregion

        #region Acting

        public void AcknowledgeNotifications(IList<int> ids)
        {
            // An empty list skips the permission check but is still passed to the store.
            DemandAttentionEdit(ids.Count > 0);
            _notificationDataAccess.AcknowledgeNotifications(ids);
        }

        public void DeleteNotifications(IList<int> ids)
        {
            DemandAttentionEdit(ids.Count > 0);
            _notificationDataAccess.DeleteNotifications(ids);
        }

        public void DeleteNotificationsByPatient(int patientId, NotificationCategory notificationCategory)
        {
            // Always demands the permission, since a patient and category always name notes to
            // delete.
            DemandAttentionEdit(true);
            _notificationDataAccess.DeleteNotificationsByPatient(patientId, notificationCategory);
        }

        public void MarkAsAcknowledged(IList<PriorityItem> priorityItems)
        {
            DemandAttentionEdit(priorityItems.Count > 0);
            // Acknowledges through the notification ids that the priority items carry.
            _notificationDataAccess.AcknowledgeNotifications(priorityItems.Select(i => i.NotificationId).ToList());
        }

        /// <summary>Refuses a user who acts on notifications without holding MyDay.Attention.Edit.</summary>
        private static void DemandAttentionEdit(bool acting)
        {
            // When acting is false, nothing is checked.
            if (acting && !SecurityFactory.GetSecurityBaseInstance().IsAuthorized("MyDay.Attention.Edit"))
            {
                throw new Exception.SecurityException("Unauthorized access", typeof(Notifications));
            }
        }

        /// <summary>
        /// Arms the flag that GenerateNotifications reads and clears before writing a
        /// compliance-achieved notification.
        /// </summary>
        public void SetCMSAchievedNotificationRequiredFlag(int patientId)
        {
            _notificationDataAccess.SetCMSAchievedNotificationRequired(patientId, true);
        }

        #endregion

        #region Generating

        /// <summary>
        /// Without download dates, the messages get no period suffix.
        /// </summary>
        public void GenerateNotifications(int companyId, int patientId, NotificationEvent notificationReasons, string data, TransportTypes transportType)
        {
            GenerateNotifications(companyId, patientId, notificationReasons, data, null, null, transportType);
        }

        /// <summary>
        /// Stores a patient notification for each patient event of the set (compliance achieved only when the
        /// patient's flag asks for it, which it then clears) and a company modem notification when the modem
        /// stopped communicating.
        /// </summary>
        public void GenerateNotifications(int companyId, int patientId, NotificationEvent notificationReasons, string data,
            DateTime? downloadStart, DateTime? downloadEnd, TransportTypes transportType)
        {
            // The suffix appears only when both dates are given, formatted as " (yyyy-MM-dd to
            // yyyy-MM-dd)" with the invariant culture.
            string period = downloadStart.HasValue && downloadEnd.HasValue
                ? string.Format(CultureInfo.InvariantCulture, " ({0:yyyy-MM-dd} to {1:yyyy-MM-dd})", downloadStart, downloadEnd) : string.Empty;
            // Events are flags, so one call can write several notifications, one for each table
            // event present in the set.
            foreach (var patientEvent in _patientEvents.Where(e => notificationReasons.HasFlag(e.Key)))
            {
                if (patientEvent.Key == NotificationEvent.ComplianceAchieved)
                {
                    // Without the armed flag, compliance achieved is skipped silently.
                    if (!_notificationDataAccess.IsCMSAchievedNotificationRequired(patientId))
                    {
                        continue;
                    }
                    // Cleared before the insert, so one armed flag yields at most one
                    // compliance-achieved notification.
                    _notificationDataAccess.SetCMSAchievedNotificationRequired(patientId, false);
                }
                // The message joins the table text, the transport type's enum name and the period,
                // for example "High leak by " + name + suffix.
                _notificationDataAccess.InsertPatientNotification(new PatientNotification
                {
                    PatientId = patientId,
                    Category = patientEvent.Value.Item1,
                    Event = patientEvent.Key,
                    Message = patientEvent.Value.Item2 + " by " + transportType + period,
                    Data = data,
                    IsPriority = patientEvent.Value.Item3,
                    Created = DateTime.UtcNow
                });
            }
            // Modem trouble is stored as a company notification, not a patient one, with the data
            // string as the serial number.
            if (notificationReasons.HasFlag(NotificationEvent.ModemNotCommunicating))
            {
                _notificationDataAccess.InsertCompanyNotification(new CompanyNotification
                {
                    CompanyId = companyId,
                    NotificationType = NotificationType.Modem,
                    Event = NotificationEvent.ModemNotCommunicating,
                    SerialNumber = data,
                    PatientName = ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientDemographics(patientId)?.LastName,
                    Message = "Modem not communicating",
                    Created = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// EDIImportFailed gives the failure message; any other event is stored as "EDI import
        /// completed".
        /// </summary>
        public void GenerateEDIRelatedNotifications(int companyId, NotificationEvent notificationReason, NotificationType notificationType)
        {
            _notificationDataAccess.InsertCompanyNotification(new CompanyNotification
            {
                CompanyId = companyId,
                NotificationType = notificationType,
                Event = notificationReason,
                Message = notificationReason == NotificationEvent.EDIImportFailed ? "EDI import failed" : "EDI import completed",
                Created = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Overwrites whatever category and event the caller set on the passed object before
        /// storing it.
        /// </summary>
        public void GenerateQuestionnaireNotification(PatientNotification patientNotification)
        {
            patientNotification.Category = NotificationCategory.Questionnaire;
            patientNotification.Event = NotificationEvent.QuestionnaireDue;
            InsertNotfication(patientNotification);
        }

        public void InsertNotfication(PatientNotification patientNotification)
        {
            // An unset creation time (DateTime.MinValue) becomes the current UTC time; a time
            // already set is kept.
            if (patientNotification.Created == DateTime.MinValue)
            {
                patientNotification.Created = DateTime.UtcNow;
            }
            _notificationDataAccess.InsertPatientNotification(patientNotification);
        }

        /// <summary>
        /// Same creation-time default as the patient overload, stored as a physician notification.
        /// </summary>
        public void InsertNotfication(PhysicianNotification physicianNotification)
        {
            if (physicianNotification.Created == DateTime.MinValue)
            {
                physicianNotification.Created = DateTime.UtcNow;
            }
            _notificationDataAccess.InsertPhysicianNotification(physicianNotification);
        }

        /// <summary>
        /// Same creation-time default, stored as a company notification.
        /// </summary>
        public void InsertNotfication(CompanyNotification companyNotification)
        {
            if (companyNotification.Created == DateTime.MinValue)
            {
                companyNotification.Created = DateTime.UtcNow;
            }
            _notificationDataAccess.InsertCompanyNotification(companyNotification);
        }

        #endregion
    }
}
