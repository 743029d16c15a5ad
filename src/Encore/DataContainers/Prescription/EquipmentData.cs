using System;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// An item of equipment of a company's list, as a prescription names it.
    /// </summary>
    public class EquipmentData
    {
        /// <summary>The item's id in the company's list.</summary>
        public int ID { get; set; }

        /// <summary>The item's guid in the system that named it (resupply).</summary>
        public Guid EquipmentGuid { get; set; }

        public string Description { get; set; }
    }
}
