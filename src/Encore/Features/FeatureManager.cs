using Encore.DAL.Interface;
using Encore.DI;

namespace Encore.Features
{
    /// <summary>
    /// The features of companies: single features and the feature sets (1 Standard, 2 LPPR) that bring several.
    /// </summary>
    public static class FeatureManager
    {
        private static IFeatureDataAccess DataAccess
        {
            get { return (IFeatureDataAccess)DIContext.GetObject("FeatureDataAccess"); }
        }

        public static void EnableCompanyFeature(int companyId, string feature)
        {
            DataAccess.SetCompanyFeature(companyId, feature, true);
        }

        public static void DisableCompanyFeature(int companyId, string feature)
        {
            DataAccess.SetCompanyFeature(companyId, feature, false);
        }

        /// <summary>Gives the company the feature set's features in place of those of other sets.</summary>
        public static void SetCompanyFeatureSet(int companyId, int featureSetId)
        {
            DataAccess.SetCompanyFeatureSet(companyId, featureSetId);
        }

        /// <summary>True when the company has the LPPR feature (of the LPPR feature set).</summary>
        public static bool CompanyIsLPPR(int companyId)
        {
            return DataAccess.CompanyHasFeature(companyId, "LPPR");
        }
    }
}
