namespace Encore.DataContainers
{
    /// <summary>
    /// The kinds of equipment a company lists; each is the list of the same number.
    /// </summary>
    public enum EquipmentType
    {
        Mask = (int)ListTypes.MaskList
    }
}
