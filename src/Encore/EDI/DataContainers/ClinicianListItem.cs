using System;

namespace Encore.EDI.DataContainers
{
    /// <summary>A clinician in an EDI entity list, with its office.</summary>
    public class ClinicianListItem : EntityListItem
    {
        public Guid OfficeGuid { get; set; }
    }
}
