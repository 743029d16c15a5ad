namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient and one of its physicians: PhysicianType SleepDoctor, PrimaryCare or Referring.</summary>
    public class PhysicianMapping
    {
        public int PatientId { get; set; }
        public int PhysicianId { get; set; }
        public string PhysicianType { get; set; }
    }
}
