using System;

namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// What happened that a notification tells about; an event may carry several.
    /// </summary>
    [Flags]
    public enum NotificationEvent
    {
        None = 0,
        ComplianceNotMet = 1,
        ComplianceAchieved = 2,
        HighLeak = 4,
        HighAHI = 8,
        TherapyDataReceived = 16,
        QuestionnaireDue = 32,
        ModemNotCommunicating = 64,
        EDIImportCompleted = 128,
        EDIImportFailed = 256
    }

    /// <summary>Whom a notification is for.</summary>
    public enum NotificationType
    {
        Patient = 0,
        Physician = 1,
        Modem = 2,
        EDI = 3
    }

    /// <summary>What a modem notification search compares its value with.</summary>
    public enum ModemNotificationSearchType
    {
        All = 0,
        SerialNumber = 1,
        PatientName = 2,
        Date = 3
    }

    /// <summary>How a date search compares.</summary>
    public enum FilterFunction
    {
        Equal = 0,
        Before = 1,
        After = 2
    }

    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1
    }

    public enum ModemNotificationsSortColumn
    {
        Date = 0,
        SerialNumber = 1,
        PatientName = 2
    }
}
