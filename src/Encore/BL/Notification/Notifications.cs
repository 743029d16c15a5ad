using System.Collections.Generic;
using System.Linq;
using Encore.BL.Interface.Notification;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DI;

namespace Encore.BL.Notification
{
    /// <summary>
    /// The business object of patient notifications.
    /// </summary>
    public class Notifications : INotifications
    {
        private readonly INotificationDataAccess _notificationDataAccess = (INotificationDataAccess)DIContext.GetObject("NotificationDataAccess");

        public IList<PriorityItem> GetPriorityItemsByUser(string username, NotificationCategory notificationCategory, PatientSearchType patientGroup)
        {
            return _notificationDataAccess.GetPriorityItems(username, notificationCategory, patientGroup);
        }

        public void MarkAsAcknowledged(IList<PriorityItem> priorityItems)
        {
            _notificationDataAccess.AcknowledgeNotifications(priorityItems.Select(i => i.NotificationId).ToList());
        }
    }
}
