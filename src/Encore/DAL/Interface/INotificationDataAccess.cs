using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Communications;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of patient, physician and company notifications.
    /// </summary>
    public interface INotificationDataAccess
    {
        /// <summary>The unacknowledged priority notifications of the patients the user sees, of a category (All: any).</summary>
        IList<PriorityItem> GetPriorityItems(string userName, NotificationCategory category, PatientSearchType patientGroup);

        /// <summary>
        /// The notifications that are not deleted, of one patient or of the patients the user sees in the scope,
        /// of a category (All: any) and state, newest first.
        /// </summary>
        IList<PatientNotification> GetPatientNotifications(int? patientId, string userName, PatientSearchType scope,
            NotificationCategory category, Status status);

        /// <summary>The company's notifications of a type, newest first.</summary>
        IList<CompanyNotification> GetCompanyNotifications(int companyId, NotificationType notificationType);

        void AcknowledgeNotifications(IList<int> notificationIds);

        void DeleteNotifications(IList<int> notificationIds);

        /// <summary>Deletes a patient's notifications of a category (All: any).</summary>
        void DeleteNotificationsByPatient(int patientId, NotificationCategory category);

        /// <summary>Stores a patient notification and sets its id.</summary>
        void InsertPatientNotification(PatientNotification notification);

        void InsertPhysicianNotification(PhysicianNotification notification);

        void InsertCompanyNotification(CompanyNotification notification);

        /// <summary>Sets (true) or clears the patient's flag that asks for a notification when compliance is achieved.</summary>
        void SetCMSAchievedNotificationRequired(int patientId, bool required);

        bool IsCMSAchievedNotificationRequired(int patientId);
    }
}
