/*
 * Reads every row of SampleNLMPatient ordered by PatientID, with Dapper filling each
 * PatientSearchResults property from the column of the same name, over a connection that is opened
 * and closed within the call.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using HL7Encore.DAL.Interface;
using HL7Encore.DataContainers;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of the sample rows seeded for previewing grid views.
    /// </summary>
    public class SampleNLMDataDataAccess : ISampleNLMDataDataAccess
    {
        public IList<PatientSearchResults> GetSampleDataPatientSearch()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<PatientSearchResults>(
                    @"SELECT PatientID, FirstName, LastName, DateOfBirth, OfficeName, Compliant, LastUploadDate
                      FROM SampleNLMPatient ORDER BY PatientID").ToList();
            }
        }
    }
}
