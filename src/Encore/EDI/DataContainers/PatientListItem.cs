using System;

namespace Encore.EDI.DataContainers
{
    /// <summary>A patient in an EDI entity list, with its office.</summary>
    public class PatientListItem : EntityListItem
    {
        public Guid OfficeGuid { get; set; }
    }
}
