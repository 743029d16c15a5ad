namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// A patient notification that asks for a user's attention until it is acknowledged.
    /// </summary>
    public class PriorityItem
    {
        public int NotificationId { get; set; }
        public PatientBrief Patient { get; set; }
        public NotificationCategory Category { get; set; }
        public string Message { get; set; }
    }
}
