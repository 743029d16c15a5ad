using Encore.DataContainers.BusinessUnits;

namespace Encore.DataContainers.People
{
    /// <summary>
    /// A person Encore knows: a physician, a user or a patient.
    /// </summary>
    public class Person
    {
        /// <summary>The person's id; -1 until the person is stored.</summary>
        public int Id { get; set; } = -1;

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }

        /// <summary>
        /// Starts as an empty Office, so it is non-null unless set to null.
        /// </summary>
        public Office PersonsOffice { get; set; } = new Office();

        /// <summary>The name laid out by a template such as "%FirstName% %LastName%" (also %MiddleName%).</summary>
        public string GetFullName(string template)
        {
            // Trim drops the space an empty outer part leaves; a null part removes its token. A
            // null template throws.
            return template.Replace("%FirstName%", FirstName).Replace("%MiddleName%", MiddleName).Replace("%LastName%", LastName).Trim();
        }
    }
}
