using System.Collections.Generic;
using Encore.DataContainers.People;

namespace Encore.DAL.Interface.ProductSupport
{
    /// <summary>
    /// Data access of the administrators product support contacts.
    /// </summary>
    public interface IProductSupportUserDataAccess
    {
        /// <summary>
        /// The company administrators of the company, where the method below returns those of one
        /// user's office.
        /// </summary>
        IList<UserPersonProfile> GetCompanyAdminUsersForCompany(int companyId);

        /// <summary>The system administrators of the user's office.</summary>
        IList<UserPersonProfile> GetOfficeAdminUsersForUserName(string username);
    }
}
