using Encore.DataContainers;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Every id and the user name come from the caller; only the time is set here.
    /// </summary>
    public interface IAuditLogDataAccess
    {
        /// <summary>Writes one audit row stamped with the UTC time.</summary>
        void InsertAudit(UserAction action, int companyId, int officeId, int userId, int patientId, string userName, string details);
    }
}
