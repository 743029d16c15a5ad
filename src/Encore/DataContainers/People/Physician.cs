/*
 * Holds one physician of a company's list, keeping the first and last names on its associated
 * Person and the phone, fax and e-mail in a dictionary keyed by contact type.
 */
namespace Encore.DataContainers.People
{
    /// <summary>
    /// A physician of a company's list: a sleep doctor or a patient's primary care physician.
    /// </summary>
    public class Physician
    {
        /// <summary>
        /// Created up front so the name properties can read and write through it without a null
        /// check; assigning null here makes them throw.
        /// </summary>
        public Person AssociatedPerson { get; set; } = new Person();
        public string Title { get; set; }
        public string GroupPractice { get; set; }
        public string ExternalId { get; set; }
        public bool IsActive { get; set; } = true;
        public AddressDC Address { get; set; } = new AddressDC();
        public ContactMethods ContactMethods { get; set; } = new ContactMethods();

        /// <summary>
        /// Forwards to AssociatedPerson, so replacing that Person changes the name read here.
        /// </summary>
        public string FirstName
        {
            get { return AssociatedPerson.FirstName; }
            set { AssociatedPerson.FirstName = value; }
        }

        public string LastName
        {
            get { return AssociatedPerson.LastName; }
            set { AssociatedPerson.LastName = value; }
        }
    }

    public enum ContactMethodType
    {
        Phone,
        Fax,
        Email
    }

    /// <summary>A person's phone, fax and e-mail.</summary>
    public class ContactMethods : System.Collections.Generic.Dictionary<ContactMethodType, string>
    {
        /// <summary>
        /// The indexer adds a missing type or overwrites an existing one, so setting Phone twice
        /// keeps only the second value.
        /// </summary>
        public void SetValue(ContactMethodType type, string value)
        {
            this[type] = value;
        }
    }
}
