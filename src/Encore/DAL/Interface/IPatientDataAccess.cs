using System.Collections.Generic;
using Encore.DataContainers;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of patients.
    /// </summary>
    public interface IPatientDataAccess
    {
        /// <summary>The patients a clinician is assigned, in the state asked for.</summary>
        IList<PatientBrief> GetPatientBriefByClinician(int clinicianId, PatientBriefFilterType filter);

        /// <summary>Assigns a patient of one clinician to another.</summary>
        void TransferPatient(int patientID, int originalClinician, int newClinician);

        int GetPatientCompanyId(int patientID);
    }
}
