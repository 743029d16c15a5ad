namespace Encore.DataContainers
{
    /// <summary>
    /// An item of one of a company's lists.
    /// </summary>
    public class EncoreListItem
    {
        /// <summary>The item's id; 0 for an item not stored yet.</summary>
        public int DataID { get; set; }

        public string Name { get; set; }
        public string ExternalID { get; set; }

        /// <summary>Inactive items stay in the list but are not offered for new use.</summary>
        public bool IsActive { get; set; }

        /// <summary>Deleted items are left out of the lists.</summary>
        public bool IsDeleted { get; set; }

        /// <summary>Devices: the model of the device definitions.</summary>
        public string Model { get; set; }
    }
}
