namespace Encore.EDI.DataContainers.EDIClient
{
    /// <summary>A patient and an equipment item prescribed to it (its current mask).</summary>
    public class AccessoryMapping
    {
        public int PatientId { get; set; }
        public int EquipmentId { get; set; }
    }
}
