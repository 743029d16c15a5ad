using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Communications;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of patient notifications.
    /// </summary>
    public interface INotificationDataAccess
    {
        /// <summary>The unacknowledged priority notifications of the patients the user sees, of a category (All: any).</summary>
        IList<PriorityItem> GetPriorityItems(string userName, NotificationCategory category, PatientSearchType patientGroup);

        void AcknowledgeNotifications(IList<int> notificationIds);
    }
}
