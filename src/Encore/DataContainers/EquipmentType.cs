namespace Encore.DataContainers
{
    /// <summary>The kinds of equipment a company lists; each value is its list's ListTypes value.</summary>
    public enum EquipmentType
    {
        Accessory = 1,
        Device = 4,
        Humidifier = 5,
        Mask = 7
    }
}
