using System;

namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A notification about a patient as the resupply dashboard shows it.
    /// </summary>
    public class SRNotification : SRPatient
    {
        public Guid NotificationGUID { get; set; }
        public string Message { get; set; }
    }
}
