namespace Encore.DAL.Interface
{
    /// <summary>
    /// Features are held per company and named by string. A feature set replaces the features of
    /// other sets.
    /// </summary>
    public interface IFeatureDataAccess
    {
        /// <summary>Gives the company the feature, or takes it away.</summary>
        void SetCompanyFeature(int companyId, string feature, bool enabled);

        /// <summary>Stores the company's feature set and gives it the set's features in place of those of other sets.</summary>
        void SetCompanyFeatureSet(int companyId, int featureSetId);

        /// <summary>
        /// Uses the same feature names SetCompanyFeature takes.
        /// </summary>
        bool CompanyHasFeature(int companyId, string feature);
    }
}
