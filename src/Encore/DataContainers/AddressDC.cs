/*
 * A postal address held as up to three street lines plus city, state, postal code and country, all
 * unvalidated strings.
 */
namespace Encore.DataContainers
{
    /// <summary>
    /// A postal address.
    /// </summary>
    public class AddressDC
    {
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Street3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }
}
