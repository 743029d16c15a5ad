/*
 * An office of a company as its edit screen holds it: ids, a Guid, name, external id, type, flat
 * address, phone and active flag.
 */
using System;

namespace Encore.DataContainers.BusinessUnits
{
    /// <summary>
    /// An office of a company with all that its screen edits.
    /// </summary>
    public class OfficeDetail
    {
        public int OfficeId { get; set; }
        public int CompanyId { get; set; }
        public Guid OfficeGuid { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public OfficeTypes OfficeType { get; set; }
        /// <summary>
        /// The address is flat strings here, while Office nests an AddressDC.
        /// </summary>
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
        public bool IsActive { get; set; }
    }
}
