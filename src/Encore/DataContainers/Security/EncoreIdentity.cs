using System.Security.Principal;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// The signed-in Encore user: who, in which company and office, of which type and country.
    /// </summary>
    public class EncoreIdentity : IIdentity
    {
        #region Properties

        /// <summary>The user name.</summary>
        public string Name { get; set; }

        /// <summary>How the user was signed in ("Encore" or "Windows").</summary>
        public string AuthenticationType { get; set; }

        /// <summary>
        /// True once any authentication type is set. MarkAuthenticated always sets one, so after it
        /// this is true.
        /// </summary>
        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(AuthenticationType); }
        }

        public int UserId { get; set; }

        public int CompanyId { get; set; }

        public int OfficeId { get; set; }

        public OfficeTypes OfficeType { get; set; }

        public CompanyTypes CompanyType { get; set; }

        /// <summary>The numeric (ISO 3166) country code of the user's company.</summary>
        public int CompanyCountry { get; set; }

        /// <summary>The country of the user's office (its company's).</summary>
        public Country OfficeCountry { get; set; }

        /// <summary>True when the company limits users to the patients of their patient groups.</summary>
        public bool IsPatientGroupFilterEnabled { get; set; }

        #endregion

        #region Methods

        /// <summary>True when the identity names a stored user.</summary>
        public bool IsValid()
        {
            // Separate from IsAuthenticated: a signed-in identity with UserId 0 or no name is
            // still invalid.
            return UserId > 0 && !string.IsNullOrEmpty(Name);
        }

        /// <summary>Marks the identity signed in by the given means.</summary>
        public void MarkAuthenticated(string authenticationType)
        {
            // A null or empty type becomes "Encore", so a type is always recorded.
            AuthenticationType = string.IsNullOrEmpty(authenticationType) ? "Encore" : authenticationType;
        }

        #endregion
    }
}
