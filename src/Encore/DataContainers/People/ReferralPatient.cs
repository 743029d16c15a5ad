/*
 * Carries a referred patient's details, sleep doctor, sleep lab and device as flat strings and
 * dates, with no ids into stored records; its only identifier is GUID.
 */
using System;

namespace Encore.DataContainers.People
{
    /// <summary>A patient referred with a therapy data file, and the device the file came from.</summary>
    public class ReferralPatient
    {
        public Guid GUID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime BirthDate { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string HomePhone { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The sleep doctor comes as names only, not as a Physician or an id.
        /// </summary>
        public string SleepDoctorFirstName { get; set; }
        public string SleepDoctorLastName { get; set; }
        public string SleepLabName { get; set; }
        public string DeviceModelNumber { get; set; }
        public string DeviceDescription { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string DeviceFirmwareVersion { get; set; }
    }
}
