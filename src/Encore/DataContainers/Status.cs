namespace Encore.DataContainers
{
    /// <summary>
    /// Which reminders (open or completed) and notifications (open or acknowledged) a list holds.
    /// </summary>
    public enum Status
    {
        Open = 0,
        Closed = 1,
        All = 2
    }
}
