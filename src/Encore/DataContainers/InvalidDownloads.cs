using System;
using System.Collections.Generic;

namespace Encore.DataContainers
{
    /// <summary>
    /// A Smart Card download that could not be read, kept with its bytes and errors.
    /// </summary>
    public class SmartCardDownloadStatistics
    {
        public int InvalidSmartCardID { get; set; }
        public int PatientId { get; set; }
        public byte[] Data { get; set; }
        public string Errors { get; set; }
    }

    /// <summary>
    /// A UDF device log that could not be read, kept with its device, bytes and errors.
    /// </summary>
    public class InvalidUDFDownload
    {
        public int InvalidUDFDownloadID { get; set; }
        public int PatientId { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public byte[] Data { get; set; }
        public IList<UDFParserErrorType> ParserErrors { get; set; } = new List<UDFParserErrorType>();
    }

    /// <summary>
    /// One error the parser met in a UDF device log.
    /// </summary>
    public class UDFParserErrorType
    {
        public bool IsFatal { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A therapy-data download of a patient as search results list it.
    /// </summary>
    public class InteractionsSearchResult
    {
        public int InteractionId { get; set; }
        public Guid InteractionGuid { get; set; }
        public string InteractionType { get; set; }
        public DateTime InteractionTime { get; set; }
        public string SerialNumber { get; set; }
        public int SessionCount { get; set; }
    }
}
