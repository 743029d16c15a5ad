using System;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>The outcome of one entity an EDI client sent: its new Encore id and GUID, or why it was refused.</summary>
    public class ImportedEntity
    {
        /// <summary>The client's own id of the entity, as sent.</summary>
        public string ExternalId { get; set; }

        public int EncoreId { get; set; }
        public Guid EncoreGuid { get; set; }

        /// <summary>The keys of the rules the entity broke; null when it was stored.</summary>
        public string Error { get; set; }
    }
}
