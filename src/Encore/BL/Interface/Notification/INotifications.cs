using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Communications;

namespace Encore.BL.Interface.Notification
{
    /// <summary>
    /// The business object of patient notifications.
    /// </summary>
    public interface INotifications
    {
        /// <summary>The unacknowledged priority notifications of the patients the user sees, of a category (All: any).</summary>
        IList<PriorityItem> GetPriorityItemsByUser(string username, NotificationCategory notificationCategory, PatientSearchType patientGroup);

        /// <summary>Acknowledges the items so that they no longer ask for attention.</summary>
        void MarkAsAcknowledged(IList<PriorityItem> priorityItems);
    }
}
