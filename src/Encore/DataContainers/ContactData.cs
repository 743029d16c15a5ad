using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// A contact with a patient: when, how (a contact type) and why (a contact reason).
    /// </summary>
    public class ContactData
    {
        public int ContactId { get; set; }
        public int PatientID { get; set; }
        public int ContactTypeId { get; set; }
        public int ContactReasonId { get; set; }
        public DateTime ContactDate { get; set; }
        public string Comments { get; set; }
        public string ContactedBy { get; set; }
    }
}
