using System;

namespace Encore.EDI.DataContainers
{
    /// <summary>
    /// What every entity exchanged with an EDI client carries: its Encore id and GUID (set when Encore stores it)
    /// and the client's own id of it.
    /// </summary>
    public class EDIEntity
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string ExternalId { get; set; }
    }
}
