using System;

namespace RI.Encore.Web.Containers.ScheduleMgmt
{
    /// <summary>A client's upload slot (UTC) and the bytes left; Reason: why an upload was refused.</summary>
    public class UploadResponse
    {
        public DateTime SlotStart { get; set; }
        public DateTime SlotEnd { get; set; }
        public long AllowanceBytes { get; set; }
        public string Reason { get; set; }
    }
}
