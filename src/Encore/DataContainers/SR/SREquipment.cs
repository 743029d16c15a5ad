namespace Encore.DataContainers.SR
{
    /// <summary>
    /// An item of a company's equipment list that resupply offers.
    /// </summary>
    public class SREquipment
    {
        public int EquipmentID { get; set; }
        public string Description { get; set; }
    }
}
