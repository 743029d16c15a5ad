using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Security;

namespace Encore.BL
{
    public class ListFacade
    {
        /// <summary>
        /// A new instance on each call; the facade keeps no state.
        /// </summary>
        public static ListFacade Factory()
        {
            return new ListFacade();
        }

        /// <summary>
        /// The active clinicians of the signed-in user's company's DME offices, named by a template such as "%FirstName% %LastName%".
        /// </summary>
        public IList<GenericListItem> GetDMEClinicians(string clinicianFullNameTemplate)
        {
            // The user data access is resolved on each call. Items keep the order GetProfiles
            // returns; no sorting or de-duplication is applied.
            return ((IUserDataAccess)DIContext.GetObject("UserDataAccess"))
                .GetProfiles(SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, null, EncoreRoleType.Clinician, OfficeTypes.DME, UserStatus.Active)
                .Select(p => new GenericListItem { Id = p.WhoAmI.Id, DataValue = p.WhoAmI.GetFullName(clinicianFullNameTemplate) }).ToList();
        }
    }
}
