namespace Encore.EDI.DataContainers.Import
{
    /// <summary>A job of an EDI job set.</summary>
    public class EDIJob
    {
        public int JobId { get; set; }
        public int JobSetId { get; set; }
        public EDIJobStatus Status { get; set; }
        public EDIDataSourceType DataSourceType { get; set; }
    }
}
