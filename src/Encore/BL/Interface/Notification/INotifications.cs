using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.BL.Interface.Notification
{
    /// <summary>
    /// The business object of notifications: generating them from events, reading them with the signed-in
    /// user's access levels, and acting on them.
    /// </summary>
    public interface INotifications
    {
        #region Reading

        IList<AccessLevelCarrier<PatientNotification>> GetNotificationsByPatient(int patientId, NotificationCategory notificationCategory);

        /// <summary>One page (1 = first) sorted by Created, Category or Message, ASC or DESC; pageCount is the number of pages.</summary>
        IList<AccessLevelCarrier<PatientNotification>> GetNotificationsByPatient(int patientId, NotificationCategory notificationCategory,
            int page, int resultsPerPage, string orderBy, string sortOrder, out int pageCount);

        /// <summary>The open notifications of the patients the user sees in the scope.</summary>
        IList<AccessLevelCarrier<PatientNotification>> GetNotificationsByUser(string username, NotificationCategory notificationCategory, PatientSearchType sType);

        /// <summary>One notification per patient and category counting its open notifications, paged as GetNotificationsByPatient.</summary>
        IList<AccessLevelCarrier<PatientNotification>> GetNotificationCountsByUser(string username, PatientSearchType sType, NotificationCategory notificationCategory,
            int page, int resultsPerPage, string orderBy, string sortOrder, out int pageCount);

        /// <summary>The unacknowledged priority notifications of the patients the user sees, of a category (All: any).</summary>
        IList<PriorityItem> GetPriorityItemsByUser(string username, NotificationCategory notificationCategory, PatientSearchType patientGroup);

        /// <summary>The company's modem notifications found by the search, sorted and paged, with the count of all found.</summary>
        IList<CompanyNotification> GetModemNotificationsForCompanyByUser(string username, int companyID, int pageNumber, int pageSize,
            ModemNotificationSearchType searchType, object searchValue, FilterFunction dateSearchOperator, SortOrder sortOrder,
            ModemNotificationsSortColumn sortColumn, out int totalNumberOfRecords);

        /// <summary>Sets what the signed-in user may do with each notification and leaves out those the user may not see.</summary>
        IList<AccessLevelCarrier<PatientNotification>> ProcessNotificationsWithAccessLevels(IList<AccessLevelCarrier<PatientNotification>> notes);

        /// <summary>One notification per patient, category and message: the newest, counting the others.</summary>
        IList<PatientNotification> MergePatientNotifications(IList<PatientNotification> notes);

        IList<AccessLevelCarrier<PatientNotification>> MergePatientNotifications(IList<AccessLevelCarrier<PatientNotification>> notes);

        #endregion

        #region Acting

        void AcknowledgeNotifications(IList<int> ids);

        void DeleteNotifications(IList<int> ids);

        void DeleteNotificationsByPatient(int patientId, NotificationCategory notificationCategory);

        /// <summary>Acknowledges the items so that they no longer ask for attention.</summary>
        void MarkAsAcknowledged(IList<PriorityItem> priorityItems);

        /// <summary>Asks for a notification when the patient achieves compliance.</summary>
        void SetCMSAchievedNotificationRequiredFlag(int patientId);

        #endregion

        #region Generating

        /// <summary>Stores the notifications each event of the set calls for.</summary>
        void GenerateNotifications(int companyId, int patientId, NotificationEvent notificationReasons, string data, TransportTypes transportType);

        /// <summary>Stores the notifications each event of the set calls for, naming the days of the download.</summary>
        void GenerateNotifications(int companyId, int patientId, NotificationEvent notificationReasons, string data,
            DateTime? downloadStart, DateTime? downloadEnd, TransportTypes transportType);

        void GenerateEDIRelatedNotifications(int companyId, NotificationEvent notificationReason, NotificationType notificationType);

        void GenerateQuestionnaireNotification(PatientNotification patientNotification);

        void InsertNotfication(PatientNotification patientNotification);

        void InsertNotfication(PhysicianNotification physicianNotification);

        void InsertNotfication(CompanyNotification companyNotification);

        #endregion
    }
}
