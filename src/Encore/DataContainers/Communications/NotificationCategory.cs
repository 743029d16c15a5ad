namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// The kinds of patient notification; All asks for every kind.
    /// </summary>
    public enum NotificationCategory
    {
        All = 0,
        Compliance = 1,
        Therapy = 2,
        Questionnaire = 3,
        EDI = 4,
        Resupply = 5
    }
}
