using System;

namespace Encore.DataContainers.People
{
    /// <summary>
    /// An invitation to a physician of a company's list to sign up as an Encore user.
    /// </summary>
    public class PhysicianInvitation
    {
        public Guid InvitationGuid { get; set; }
        public int CompanyId { get; set; }
        public int PhysicianId { get; set; }
        public string Email { get; set; }
        public string InvitedBy { get; set; }
        public bool Confirmed { get; set; }
    }
}
