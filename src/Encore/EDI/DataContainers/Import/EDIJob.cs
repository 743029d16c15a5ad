/*
 * One entity job of a job set, with its step and data form.
 */
namespace Encore.EDI.DataContainers.Import
{
    public class EDIJob
    {
        public int JobId { get; set; }
        public int JobSetId { get; set; }
        public EDIJobStatus Status { get; set; }
        public EDIDataSourceType DataSourceType { get; set; }
    }
}
