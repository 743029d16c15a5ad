using System;

namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// The kinds of item My Day lists: reminders and each category of notification.
    /// </summary>
    public enum MyDayNavItemType
    {
        Reminders = 0,
        Compliance = 1,
        Therapy = 2,
        Questionnaire = 3
    }

    /// <summary>A My Day navigation entry: a kind of item and how many there are.</summary>
    public class MyDayNavDataItem
    {
        public MyDayNavItemType ItemType { get; set; }
        public int Count { get; set; }
    }

    /// <summary>A reminder or notification of the company as My Day lists it.</summary>
    public class MyDayCompanyItem
    {
        public MyDayNavItemType ItemType { get; set; }
        public int ItemId { get; set; }
        public int PatientID { get; set; }
        public string PatientName { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }

        /// <summary>The date as the culture asked for writes it.</summary>
        public string DateText { get; set; }
    }

    /// <summary>A patient with open items, and how many of each.</summary>
    public class MyDayPatientInfo
    {
        public int PatientID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int ReminderCount { get; set; }
        public int NotificationCount { get; set; }
    }

    /// <summary>How many items of a kind a patient has.</summary>
    public class MyDayItemDetailCount
    {
        public MyDayNavItemType ItemType { get; set; }
        public int Count { get; set; }
    }
}
