/*
 * Carries one patient grid row as plain settable values; the sample-data access returns lists of
 * these to preview the grid.
 */
using System;

namespace HL7Encore.DataContainers
{
    /// <summary>
    /// A row of the patient grid.
    /// </summary>
    public class PatientSearchResults
    {
        public int PatientID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string OfficeName { get; set; }
        public bool Compliant { get; set; }
        /// <summary>
        /// Nullable, unlike DateOfBirth, so a row can carry no upload date.
        /// </summary>
        public DateTime? LastUploadDate { get; set; }
    }
}
