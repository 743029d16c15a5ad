/*
 * Supplies fixed permission key strings for product support features. Each key starts with
 * "ProductSupport." and uses the same dotted form as the keys the therapy data facade passes to
 * SecurityFacade.IsAuthorized.
 */
namespace Encore.BL.Facades
{
    public static class ProductSupportSecurityKeys
    {
        /// <summary>
        /// These are getter-only properties returning literals, so callers cannot reassign a key
        /// and every read yields the same text.
        /// </summary>
        public static string CompanyView { get { return "ProductSupport.CompanyView"; } }
        public static string CompanySearch { get { return "ProductSupport.CompanySearch"; } }
        public static string CompanyUpdate { get { return "ProductSupport.CompanyUpdate"; } }
        public static string CreateCompany { get { return "ProductSupport.CreateCompany"; } }
        public static string ResetPassword { get { return "ProductSupport.ResetPassword"; } }
        public static string ShipModem { get { return "ProductSupport.ShipModem"; } }
        public static string DecommissionModem { get { return "ProductSupport.DecommissionModem"; } }

        public static string ModemManagement { get { return "ProductSupport.ModemManagement"; } }
        public static string UserManagement { get { return "ProductSupport.UserManagement"; } }
        public static string OfficeManagement { get { return "ProductSupport.OfficeManagement"; } }

        public static string AuditLog { get { return "ProductSupport.AuditLog"; } }
    }
}
