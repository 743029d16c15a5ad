using System.Collections.Generic;
using HL7Encore.DataContainers;

namespace HL7Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the sample rows that preview a grid view (named list management).
    /// </summary>
    public interface ISampleNLMDataDataAccess
    {
        IList<PatientSearchResults> GetSampleDataPatientSearch();
    }
}
