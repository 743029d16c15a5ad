using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// A note on a patient.
    /// </summary>
    public class Note
    {
        public int NoteId { get; set; }
        public int PatientId { get; set; }
        public string Text { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
    }
}
