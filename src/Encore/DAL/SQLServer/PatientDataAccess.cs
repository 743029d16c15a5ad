using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of patients. A patient's id is the id of its person.
    /// </summary>
    public class PatientDataAccess : IPatientDataAccess
    {
        private const string BriefSelect =
            "SELECT pa.PatientId AS PatientID, p.FirstName, p.LastName, pa.OfficeId, pa.ClinicianId, pa.IsActive FROM Patient pa JOIN Person p ON p.PersonId = pa.PatientId";

        /// <summary>
        /// The condition on patient pa that a user (@userId of company @companyId) sees the patient under the search type.
        /// </summary>
        internal static string VisiblePatients(PatientSearchType searchType)
        {
            switch (searchType)
            {
                case PatientSearchType.MyPatients:
                    return "pa.CompanyId = @companyId AND pa.ClinicianId = @userId";
                case PatientSearchType.PatientGroupPatients:
                    return "pa.CompanyId = @companyId AND pa.PatientGroupId IN (SELECT PatientGroupId FROM UserPatientGroup WHERE UserId = @userId)";
                default:
                    return "pa.CompanyId = @companyId";
            }
        }

        public IList<PatientBrief> GetPatientBriefByClinician(int clinicianId, PatientBriefFilterType filter)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<PatientBrief>(
                    BriefSelect + " WHERE pa.ClinicianId = @clinicianId AND (@active IS NULL OR pa.IsActive = @active) ORDER BY p.LastName, p.FirstName",
                    new { clinicianId, active = filter == PatientBriefFilterType.All ? (bool?)null : filter == PatientBriefFilterType.Active }).ToList();
            }
        }

        public void TransferPatient(int patientID, int originalClinician, int newClinician)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Patient SET ClinicianId = @newClinician WHERE PatientId = @patientID AND ClinicianId = @originalClinician",
                    new { patientID, originalClinician, newClinician });
            }
        }

        public int GetPatientCompanyId(int patientID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<int>("SELECT CompanyId FROM Patient WHERE PatientId = @patientID", new { patientID });
            }
        }
    }
}
