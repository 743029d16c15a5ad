namespace Encore.DataContainers.SR
{
    /// <summary>
    /// An item of a company's equipment list (its list item id) and whether supply replacement offers it.
    /// </summary>
    public class SREquipment
    {
        public int EquipmentID { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
    }
}
