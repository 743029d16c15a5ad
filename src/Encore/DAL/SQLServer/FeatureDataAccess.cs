/*
 * Keeps the features enabled for each company as rows of CompanyFeature, which are set singly or
 * replaced as a group from a feature set, and answers whether a company has a feature.
 */
using Dapper;
using Encore.DAL.Interface;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of the features each company has (CompanyFeature) and of the feature sets (FeatureSetFeature).
    /// </summary>
    public class FeatureDataAccess : IFeatureDataAccess
    {
        public void SetCompanyFeature(int companyId, string feature, bool enabled)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Enabling twice is harmless because OR IGNORE skips a row that breaks a
                // uniqueness rule. Disabling a feature that is not there deletes nothing.
                connection.Execute(enabled
                    ? "INSERT OR IGNORE INTO CompanyFeature (CompanyId, Feature) VALUES (@companyId, @feature)"
                    : "DELETE FROM CompanyFeature WHERE CompanyId = @companyId AND Feature = @feature",
                    new { companyId, feature });
            }
        }

        public void SetCompanyFeatureSet(int companyId, int featureSetId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Removes every feature that belongs to any set, not just the previous one, so
                // individually set features that are in no set survive. It then adds the chosen
                // set's features and records the set on CompanyAccount, updating it if the
                // CompanyId already exists. An unknown featureSetId leaves the company with no set
                // features.
                connection.Execute(
                    @"DELETE FROM CompanyFeature WHERE CompanyId = @companyId AND Feature IN (SELECT Feature FROM FeatureSetFeature);
                      INSERT INTO CompanyFeature (CompanyId, Feature) SELECT @companyId, Feature FROM FeatureSetFeature WHERE FeatureSetId = @featureSetId;
                      INSERT INTO CompanyAccount (CompanyId, FeatureSetId) VALUES (@companyId, @featureSetId)
                      ON CONFLICT (CompanyId) DO UPDATE SET FeatureSetId = excluded.FeatureSetId;",
                    new { companyId, featureSetId });
            }
        }

        public bool CompanyHasFeature(int companyId, string feature)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // EXISTS yields 0 or 1, which Dapper converts to the bool.
                return connection.ExecuteScalar<bool>(
                    "SELECT EXISTS (SELECT 1 FROM CompanyFeature WHERE CompanyId = @companyId AND Feature = @feature)", new { companyId, feature });
            }
        }
    }
}
