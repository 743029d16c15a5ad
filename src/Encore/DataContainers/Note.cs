/*
 * A note written about a patient, with who wrote it and when.
 */
using System;

namespace Encore.DataContainers
{
    public class Note
    {
        public int NoteId { get; set; }
        public int PatientId { get; set; }
        public string Text { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
    }
}
