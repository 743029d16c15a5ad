namespace Encore.EDI.DataContainers
{
    /// <summary>An item of the company's equipment lists in an EDI entity list.</summary>
    public class EquipmentListItem : EntityListItem
    {
        public Encore.DataContainers.EquipmentType EquipmentType { get; set; }
    }
}
