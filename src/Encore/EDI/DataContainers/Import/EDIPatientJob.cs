using Compression;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>A taken job with its compressed patient document.</summary>
    public class EDIPatientJob
    {
        public int JobId { get; set; }
        public byte[] Data { get; set; }
        public CompressionTypes Compression { get; set; }
    }
}
