/*
 * An office as a search result lists it: its id, name, external id, type, and the city, state and
 * postal code of its address.
 */
namespace Encore.DataContainers.BusinessUnits
{
    public class OfficeSearchResult
    {
        public int OfficeId { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public OfficeTypes OfficeType { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
    }
}
