using System;
using Encore.DataContainers.BusinessUnits;
using Zentevik.Obtedex.ActiveReports.DataContainers;

namespace Encore.DataContainers.People
{
    /// <summary>
    /// A patient with the person behind it, its office, clinician and physicians.
    /// </summary>
    public class Patient : IReportPatient
    {
        /// <summary>The patient's id, the id of its person; 0 until the patient is stored.</summary>
        public int PatientID { get; set; }

        public Guid PatientGuid { get; set; }
        public Person AssociatedPerson { get; set; } = new Person();

        public string FirstName
        {
            get { return AssociatedPerson.FirstName; }
            set { AssociatedPerson.FirstName = value; }
        }

        public string LastName
        {
            get { return AssociatedPerson.LastName; }
            set { AssociatedPerson.LastName = value; }
        }

        public string MiddleName
        {
            get { return AssociatedPerson.MiddleName; }
            set { AssociatedPerson.MiddleName = value; }
        }

        /// <summary>The patient's id at the facility (the patient UUID).</summary>
        public string FacilityPatientID { get; set; }

        public DateTime BirthDate { get; set; }
        public string Gender { get; set; }
        public string MaritalStatus { get; set; }
        public string ContactPreference { get; set; }
        public AddressDC PatientAddress { get; set; } = new AddressDC();
        public string HomePhone { get; set; }
        public string AlternatePhone { get; set; }
        public string Email { get; set; }

        /// <summary>The patient's office (its Id).</summary>
        public Office Office { get; set; } = new Office();

        /// <summary>The user who is the patient's clinician; 0 for none.</summary>
        public int ClinicianId { get; set; }

        public Physician SleepDoctor { get; set; } = new Physician();
        public Physician PrimaryCarePhysician { get; set; } = new Physician();
        public Physician ReferringPhysician { get; set; } = new Physician();

        /// <summary>The patient's sleep lab; 0 for none.</summary>
        public int SleepLabId { get; set; }

        /// <summary>Hours from UTC of the patient's time zone.</summary>
        public double PatientTimeZoneOffset { get; set; }

        public bool IsActive { get; set; } = true;

        /// <summary>True when the patient is linked to SleepMapper, the patients' therapy app.</summary>
        public bool PCMLink { get; set; }

        /// <summary>The patient's hour at which a therapy day begins.</summary>
        public int StartOfDayHour { get; set; }

        public string LsValue { get; set; }
        public byte[] PatientPhoto { get; set; }
        public string ClinicianFirstName { get; set; }
        public string ClinicianLastName { get; set; }
        public string ClinicianTitle { get; set; }
        public string CurrentMaskDescription { get; set; }
    }
}
