using System;

namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// A notification about a patient. Count starts at 1, so a notification that was never merged
    /// counts only itself.
    /// </summary>
    public class PatientNotification
    {
        public int NotificationId { get; set; }
        public int PatientId { get; set; }
        public string PatientName { get; set; }
        public NotificationCategory Category { get; set; }
        /// <summary>
        /// Event says what happened; Category is a separate enum, so the two are set independently.
        /// </summary>
        public NotificationEvent Event { get; set; }
        public string Message { get; set; }

        /// <summary>The data the event came with, e.g. the value that broke a threshold.</summary>
        public string Data { get; set; }

        /// <summary>True when the notification asks for attention until acknowledged.</summary>
        public bool IsPriority { get; set; }

        public bool Acknowledged { get; set; }
        public DateTime Created { get; set; }

        /// <summary>How many notifications this one stands for (merged or counted).</summary>
        public int Count { get; set; } = 1;
    }

    /// <summary>
    /// A notification for a physician about a patient.
    /// </summary>
    public class PhysicianNotification
    {
        public int NotificationId { get; set; }
        /// <summary>
        /// PhysicianId is who receives the notification; PatientId is the patient it is about.
        /// </summary>
        public int PhysicianId { get; set; }
        public int PatientId { get; set; }
        public string Message { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>
    /// A notification for a whole company, e.g. about a modem or an EDI import.
    /// </summary>
    public class CompanyNotification
    {
        public int NotificationId { get; set; }
        public int CompanyId { get; set; }
        /// <summary>
        /// NotificationType and Event are separate enums, so both must be set to describe what
        /// happened.
        /// </summary>
        public NotificationType NotificationType { get; set; }
        public NotificationEvent Event { get; set; }
        public string SerialNumber { get; set; }
        public string PatientName { get; set; }
        public string Message { get; set; }
        public DateTime Created { get; set; }
    }
}
