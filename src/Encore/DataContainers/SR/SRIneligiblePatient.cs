namespace Encore.DataContainers.SR
{
    /// <summary>
    /// A patient not eligible for resupply and the reason.
    /// </summary>
    public class SRIneligiblePatient : SRPatient
    {
        public string Reason { get; set; }
    }
}
