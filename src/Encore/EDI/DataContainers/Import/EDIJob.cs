namespace Encore.EDI.DataContainers.Import
{
    /// <summary>An entity job of an EDI job set: the import of the patients of one document.</summary>
    public class EDIJob
    {
        public int JobId { get; set; }
        public int JobSetId { get; set; }
        public EDIJobStatus Status { get; set; }
        public EDIDataSourceType DataSourceType { get; set; }
    }
}
