using System.Collections.Generic;
using Encore.DataContainers.BusinessUnits;

namespace Encore.DAL.Interface.ProductSupport
{
    /// <summary>
    /// Data access of the companies of the installation, across all of them.
    /// </summary>
    public interface ICompanyDataAccess
    {
        /// <summary>A company; null when there is none.</summary>
        Company GetCompany(int id);

        /// <summary>The companies whose name contains the filter.</summary>
        IEnumerable<CompanySearchView> SearchCompaniesByCompanyName(string filter);

        /// <summary>
        /// Searches on the ship-to company ID that UpdateCompany stores. The filter is a string,
        /// not a number.
        /// </summary>
        IEnumerable<CompanySearchView> SearchCompaniesByShipToCompanyID(string filter);

        /// <summary>
        /// Searches on the sold-to company ID that UpdateCompany stores. The filter is a string, as
        /// in the other searches.
        /// </summary>
        IEnumerable<CompanySearchView> SearchCompaniesBySoldToCompanyID(string filter);

        /// <summary>The companies with a user whose name contains the filter.</summary>
        IEnumerable<CompanySearchView> SearchCompaniesByUserName(string filter);

        /// <summary>The companies with an office whose postal code contains the filter.</summary>
        IEnumerable<CompanySearchView> SearchCompaniesByOfficePostalCode(string filter);

        /// <summary>Stores a company's name, type, country, ship-to and sold-to IDs, with an audit row.</summary>
        void UpdateCompany(Company company);

        /// <summary>Ends the forced bi-level Rx trials of the company's patients.</summary>
        void RemoveCompaniesBiLevelTrialCanidates(int companyId);

        void ActivateCompany(int companyId);

        void DeactivateCompany(int companyId);

        IList<CountryData> GetInstanceCountries();
    }
}
