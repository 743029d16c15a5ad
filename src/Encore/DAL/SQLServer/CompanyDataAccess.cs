/*
 * Reads and changes the installation's Company rows through Dapper, opening a SQLite connection
 * per call. Reads join CompanyAccount for ship-to, sold-to and feature set. Every search method
 * passes a LIKE condition to one private helper, which appends it to the shared select and sorts
 * by name. An update writes Company, upserts the account row and then logs an audit.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.Auditor;
using Encore.DAL.Interface.ProductSupport;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of the companies of the installation, across all of them; ship-to and sold-to IDs and the
    /// feature set are kept in CompanyAccount.
    /// </summary>
    public class CompanyDataAccess : ICompanyDataAccess
    {
        /// <summary>
        /// The LEFT JOIN keeps companies without an account row, whose IDs come back null and whose
        /// FeatureSetID becomes 0. The trailing space lets a WHERE clause be appended.
        /// </summary>
        private const string CompanySelect =
            @"SELECT c.CompanyId AS Id, c.Name, c.CompanyType AS Type, c.Country AS ShippedToCountry, c.IsActive,
                     a.ShipToCompanyID, a.SoldToCompanyID, COALESCE(a.FeatureSetId, 0) AS FeatureSetID
              FROM Company c LEFT JOIN CompanyAccount a ON a.CompanyId = c.CompanyId ";

        public Company GetCompany(int id)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Null when no company has the id. Dapper's QuerySingleOrDefault throws if more
                // than one row comes back.
                return connection.QuerySingleOrDefault<Company>(CompanySelect + "WHERE c.CompanyId = @id", new { id });
            }
        }

        public IEnumerable<CompanySearchView> SearchCompaniesByCompanyName(string filter)
        {
            return Search("c.Name LIKE @pattern", filter);
        }

        public IEnumerable<CompanySearchView> SearchCompaniesByShipToCompanyID(string filter)
        {
            return Search("a.ShipToCompanyID LIKE @pattern", filter);
        }

        public IEnumerable<CompanySearchView> SearchCompaniesBySoldToCompanyID(string filter)
        {
            return Search("a.SoldToCompanyID LIKE @pattern", filter);
        }

        public IEnumerable<CompanySearchView> SearchCompaniesByUserName(string filter)
        {
            // EXISTS lists a company once even when several of its users match.
            return Search("EXISTS (SELECT 1 FROM Users u WHERE u.CompanyId = c.CompanyId AND u.UserName LIKE @pattern)", filter);
        }

        public IEnumerable<CompanySearchView> SearchCompaniesByOfficePostalCode(string filter)
        {
            return Search("EXISTS (SELECT 1 FROM Office o WHERE o.CompanyId = c.CompanyId AND o.PostalCode LIKE @pattern)", filter);
        }

        /// <summary>The companies the condition picks, by name; its @pattern is the filter within any text.</summary>
        private static IEnumerable<CompanySearchView> Search(string condition, string filter)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Example: filter "ab" becomes "%ab%" and matches "Cabot". Any % or _ inside the
                // filter keeps its LIKE meaning. ToList reads every row before the connection is
                // disposed.
                return connection.Query<CompanySearchView>(CompanySelect + "WHERE " + condition + " ORDER BY c.Name",
                    new { pattern = "%" + filter + "%" }).ToList();
            }
        }

        public void UpdateCompany(Company company)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The upsert creates the account row when it is missing, and otherwise changes
                // only the two IDs; FeatureSetId is never written here.
                connection.Execute(
                    @"UPDATE Company SET Name = @Name, CompanyType = @Type, Country = @ShippedToCountry WHERE CompanyId = @Id;
                      INSERT INTO CompanyAccount (CompanyId, ShipToCompanyID, SoldToCompanyID) VALUES (@Id, @ShipToCompanyID, @SoldToCompanyID)
                      ON CONFLICT (CompanyId) DO UPDATE SET ShipToCompanyID = excluded.ShipToCompanyID, SoldToCompanyID = excluded.SoldToCompanyID;",
                    company);
            }
            // The audit is logged after the connection closes, with the company id and "Name,
            // Type" as its note.
            AuditBL.LogAudit(UserAction.ChangeCompanyInfo, company.Id, 0, 0, 0, company.Name + ", " + company.Type);
        }

        public void RemoveCompaniesBiLevelTrialCanidates(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Clears the forced bi-level trial and its start for every patient of the company.
                connection.Execute("UPDATE Patient SET ForceBiLevelTrial = 0, ForceBiLevelTrialStart = NULL WHERE CompanyId = @companyId", new { companyId });
            }
        }

        public void ActivateCompany(int companyId)
        {
            SetActive(companyId, true);
        }

        public void DeactivateCompany(int companyId)
        {
            SetActive(companyId, false);
        }

        /// <summary>
        /// Shared by activation and deactivation; only the IsActive flag changes.
        /// </summary>
        private static void SetActive(int companyId, bool active)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Company SET IsActive = @active WHERE CompanyId = @companyId", new { companyId, active });
            }
        }

        public IList<CountryData> GetInstanceCountries()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The installation's countries, not filtered by company, sorted by name.
                return connection.Query<CountryData>("SELECT CountryId AS Id, Name FROM InstanceCountry ORDER BY Name").ToList();
            }
        }
    }
}
