namespace Encore.EDI.DataContainers.Import
{
    /// <summary>One import from an older Encore installation, run by an import machine.</summary>
    public class EDIJobSet
    {
        public int JobSetId { get; set; }
        public string MachineId { get; set; }
        public bool IsMapping { get; set; }
        public EDIDataSourceType DataSourceType { get; set; }
        public EDIJobSetStatus Status { get; set; }
        public int EntityJobCount { get; set; }
    }
}
