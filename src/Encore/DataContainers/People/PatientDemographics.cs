/*
 * Flattens what is shown of one patient into plain settable properties: its identity, birth date,
 * address and contact fields, then the names, titles and contact data of its clinician, primary
 * care physician and sleep doctor, its sleep lab and its facility. Gender, marital status and
 * contact method use the enums of this namespace, where Patient keeps these as strings. The class
 * holds no logic or defaults, so strings and byte arrays start null and enums start at their 0
 * member.
 */
using System;

namespace Encore.DataContainers.People
{
    /// <summary>
    /// What patient screens and reports show of a patient: the patient, its clinician, physicians, sleep lab and facility.
    /// </summary>
    public class PatientDemographics
    {
        public Guid PatientGUID { get; set; }
        public string FacilityPatientID { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public DateTime BirthDate { get; set; }
        public GenderType Gender { get; set; }
        public MaritalStatusType MaritalStatus { get; set; }
        public PreferredContactMethods PreferredContactMethod { get; set; }
        /// <summary>
        /// The address is flat: Address and Address2 are two street lines, with no AddressDC as
        /// Patient uses.
        /// </summary>
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string HomePhone { get; set; }
        public string AlternatePhone { get; set; }
        public string Email { get; set; }

        /// <summary>Hours from UTC of the patient's time zone.</summary>
        public double TimeZoneOffset { get; set; }

        /// <summary>The hour a therapy day starts for the patient (the setting in effect).</summary>
        public int StartOfDayHour { get; set; }

        public string ClinicianFirstName { get; set; }
        public string ClinicianLastName { get; set; }
        public string PcpFirstName { get; set; }
        public string PcpLastName { get; set; }
        public string SleepDoctorFirstName { get; set; }
        public string SleepDoctorLastName { get; set; }
        public string SleepLab { get; set; }
        /// <summary>
        /// The facility fields hold its name, address and logo as flat values; FacilityAddress2
        /// comes after FacilityPostalCode rather than next to FacilityAddress.
        /// </summary>
        public string FacilityName { get; set; }
        public string FacilityAddress { get; set; }
        public string FacilityCity { get; set; }
        public string FacilityState { get; set; }
        public string FacilityPostalCode { get; set; }
        public string FacilityAddress2 { get; set; }
        /// <summary>
        /// Logo and photo are raw bytes with no image format stated here.
        /// </summary>
        public byte[] FacilityLogo { get; set; }
        public string LsValue { get; set; }
        public byte[] PatientPhoto { get; set; }
        public string ClinicianTitle { get; set; }
        public string CurrentMaskDescription { get; set; }
        public string PcpPhone { get; set; }
        public string PcpTitle { get; set; }
        public string SleepDoctorTitle { get; set; }
        public string SleepDoctorGroupPractice { get; set; }
        /// <summary>
        /// The sleep doctor has full address, email, fax and phone strings, while the primary care
        /// physician has only a phone.
        /// </summary>
        public string SleepDoctorAddress1 { get; set; }
        public string SleepDoctorAddress2 { get; set; }
        public string SleepDoctorCity { get; set; }
        public string SleepDoctorState { get; set; }
        public string SleepDoctorPostal { get; set; }
        public string SleepDoctorCountry { get; set; }
        public string SleepDoctorEmail { get; set; }
        public string SleepDoctorFax { get; set; }
        public string SleepDoctorPhone { get; set; }
    }
}
