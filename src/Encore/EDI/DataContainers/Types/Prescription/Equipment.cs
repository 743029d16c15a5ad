using Encore.DataContainers;

namespace Encore.EDI.DataContainers.Types.Prescription
{
    /// <summary>An item of the company's equipment lists exchanged by EDI; devices name their model of the device definitions.</summary>
    public class Equipment : EDIEntity
    {
        public string Description { get; set; }
        public EquipmentType EquipmentType { get; set; }
        public string Model { get; set; }
    }
}
