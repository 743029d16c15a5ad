using System.Collections.Generic;
using Encore.DataContainers.Security;

namespace Encore.EDI.DataContainers.Types.People
{
    /// <summary>An Encore user exchanged by EDI.</summary>
    public class User : EDIEntity
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int OfficeId { get; set; }

        /// <summary>The roles a new user gets; clinicians and clinical assistants get theirs.</summary>
        public List<EncoreRoleType> Roles { get; set; } = new List<EncoreRoleType>();
    }
}
