namespace Encore.EDI.DataContainers.Types.DeviceData
{
    /// <summary>A device the company sells under its own label: the label's name and the model of the device definitions it is.</summary>
    public class PrivateLabelDeviceDT
    {
        public string Name { get; set; }
        public string Model { get; set; }
    }
}
