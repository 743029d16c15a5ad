using System.Threading;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;

namespace Encore.Auditor
{
    public static class AuditBL
    {
        /// <summary>
        /// Writes an audit row for the action with the current user and the UTC time.
        /// </summary>
        public static void LogAudit(UserAction action, int companyId, int officeId, int userId, int patientId, string details)
        {
            // A thread without a principal is logged with a null user name rather than failing.
            string userName = Thread.CurrentPrincipal != null ? Thread.CurrentPrincipal.Identity.Name : null;
            ((IAuditLogDataAccess)DIContext.GetObject("AuditLogDataAccess")).InsertAudit(action, companyId, officeId, userId, patientId, userName, details);
        }
    }
}
