using System;

namespace Encore.EDI.DataContainers.Types.People
{
    /// <summary>
    /// A patient exchanged by EDI; ExternalId is the facility patient ID. The related entities are given
    /// by their Encore ids, 0 for none. Prescriptions are not part of it.
    /// </summary>
    public class PatientDT : EDIEntity
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public DateTime BirthDate { get; set; }
        public string Gender { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string HomePhone { get; set; }
        public string Email { get; set; }
        public bool IsActive { get; set; } = true;
        public int OfficeId { get; set; }
        public int ClinicianId { get; set; }
        public int ClinicalAssistantId { get; set; }
        public int SleepDoctorId { get; set; }
        public int PrimaryCarePhysicianId { get; set; }
        public int ReferringPhysicianId { get; set; }
        public int SleepLabId { get; set; }
        public int InsuranceProviderId { get; set; }
    }
}
