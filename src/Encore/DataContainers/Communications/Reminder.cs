using System;
using System.Collections.Generic;
using Encore.DataContainers.Security;

namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// A reminder about a patient, assigned to users and/or roles, due on a date.
    /// </summary>
    public class Reminder
    {
        public int ReminderId { get; set; }
        public PatientBrief Patient { get; set; } = new PatientBrief();
        public string Text { get; set; }
        public DateTime DueDate { get; set; }
        public IList<int> AssignedUserIds { get; set; } = new List<int>();
        public IList<EncoreRoleType> AssignedRoles { get; set; } = new List<EncoreRoleType>();
        public string CreatedBy { get; set; }
        public bool Completed { get; set; }
    }
}
