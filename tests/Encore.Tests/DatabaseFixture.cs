using System;
using System.IO;
using Dapper;
using Encore.BL.Facades;
using Encore.DAL.SQLServer;
using Encore.DataContainers.Security;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Encore.Tests
{
    /// <summary>
    /// One fresh database file for the whole test run, set in ENCORE_DB before any facade is touched.
    /// </summary>
    public class DatabaseFixture
    {
        public const string AdminName = "sysadmin";
        public const string AdminPassword = "Encore#2026";
        public const string SupportName = "psupport";
        public const string SupportPassword = "Support#2026";

        /// <summary>
        /// Shared by every test in the run; Interlocked keeps two increments from yielding the same
        /// number.
        /// </summary>
        private static int _counter;

        public DatabaseFixture()
        {
            // A GUID-named folder per run means a file left by an earlier run is never reused.
            // Only the path is set here; nothing opens the file yet.
            string folder = Path.Combine(Path.GetTempPath(), "encore-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("ENCORE_DB", Path.Combine(folder, "encore.db"));
        }

        /// <summary>A name no other test row has.</summary>
        public static string UniqueName(string prefix)
        {
            // The counter keeps names distinct within the run, and six GUID hex digits keep them
            // apart from rows already in the file. UniqueName("user") gives "user3" followed by
            // six hex digits.
            return prefix + System.Threading.Interlocked.Increment(ref _counter) + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>Runs SQL of a test's own set-up against the test database.</summary>
        public static T Sql<T>(string sql, object parameters = null)
        {
            // Each call opens and disposes its own connection, so nothing is held between set-up
            // statements.
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<T>(sql, parameters);
            }
        }

        /// <summary>Adds a user of a company and office with the given role, as the user screens will.</summary>
        public static string AddUser(string password, EncoreRoleType role = EncoreRoleType.SystemAdministrator, int companyId = 1, int officeId = 1)
        {
            string userName = UniqueName("user");
            // The three statements must stay in this order: each last_insert_rowid() refers to the
            // row inserted by the statement just before it.
            Sql<int>(@"INSERT INTO Person (CompanyId, FirstName, LastName) VALUES (@companyId, 'Test', @userName);
                       INSERT INTO Users (UserId, UserName, PasswordHash, CompanyId, OfficeId, PasswordChanged)
                       VALUES (last_insert_rowid(), @userName, @hash, @companyId, @officeId, datetime('now'));
                       INSERT INTO UserRole (UserId, RoleId) VALUES (last_insert_rowid(), @roleId);",
                new { userName, hash = Encore.Security.SecurityBase.SaltPasswordHash(Encore.Security.SecurityBase.HashPassword(password)), roleId = (int)role, companyId, officeId });
            return userName;
        }

        /// <summary>Adds a DME company with one office and signs in as its system administrator.</summary>
        public static int SignInAsAdminOfNewCompany()
        {
            // RETURNING lets ExecuteScalar yield the new id without a second query.
            int companyId = Sql<int>(
                @"INSERT INTO Company (CompanyGuid, Name, CompanyType, Country) VALUES (@companyGuid, @name, 1, 840) RETURNING CompanyId",
                new { companyGuid = Guid.NewGuid().ToString(), name = UniqueName("Company ") });
            int officeId = Sql<int>(
                @"INSERT INTO Office (CompanyId, OfficeGuid, Name, OfficeType) VALUES (@companyId, @officeGuid, 'Head Office', 1) RETURNING OfficeId",
                new { companyId, officeGuid = Guid.NewGuid().ToString() });
            // The password is fixed so the next line can sign in. Signing in replaces the current
            // identity for the rest of the calling test.
            string userName = AddUser("Company#01", EncoreRoleType.SystemAdministrator, companyId, officeId);
            Assert.Equal(Encore.DataContainers.Security.AuthenticationResult.Successful, SecurityFacade.Authenticate(userName, "Company#01"));
            return companyId;
        }

        /// <summary>Saves a patient of the signed-in user's office through the facade, as the patient screen does.</summary>
        public static Encore.DataContainers.People.Patient AddPatient(int clinicianId = 0)
        {
            var patient = new Encore.DataContainers.People.Patient
            {
                FirstName = "Pat",
                LastName = UniqueName("Jones"),
                BirthDate = new DateTime(1960, 5, 17),
                ClinicianId = clinicianId
            };
            // Takes the office from the signed-in identity, so a user must be signed in before
            // this runs.
            patient.Office.Id = SecurityFacade.CurrentIdentity.OfficeId;
            Microsoft.Practices.EnterpriseLibrary.Validation.ValidationResults results;
            Assert.True(PatientManagementFacade.SavePatient(patient, null, out results));
            return patient;
        }

        /// <summary>
        /// A download in the parser stand-in's form: one session a night from the first night at 22:00 UTC,
        /// and a flow waveform in the first session.
        /// </summary>
        public static byte[] TherapyDownload(string serial, DateTime firstNight, int nights, int usageMinutes)
        {
            var text = new System.Text.StringBuilder("ENCORE-THERAPY 1\nDEVICE " + serial + " REMstarAuto 2.1\n");
            for (int night = 0; night < nights; night++)
            {
                // With nights = 3 and usageMinutes = 300 this gives three lines on consecutive
                // days, each with 300 and 310 and the night index 0, 1 and 2. The invariant
                // culture keeps the date digits independent of the thread culture, which tests
                // change.
                text.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "SESSION {0:yyyy-MM-dd}T22:00 {1} {2} 9.5 11.5 24 {3} 6\n",
                    firstNight.AddDays(night), usageMinutes, usageMinutes + 10, night);
            }
            // Written once, for the first night only, so a download with zero nights still carries
            // a waveform line.
            text.AppendFormat("WAVE Flow {0:yyyy-MM-dd}T22:30:00 0.2 10,20,15\n", firstNight);
            return System.Text.Encoding.UTF8.GetBytes(text.ToString());
        }

        /// <summary>Signs in as the seeded system administrator.</summary>
        public static void SignInAsAdmin()
        {
            // Relies on the seeded administrator account in the fresh database.
            Assert.Equal(Encore.DataContainers.Security.AuthenticationResult.Successful,
                SecurityFacade.Authenticate(AdminName, AdminPassword));
        }
    }

    /// <summary>
    /// This name must match every [Collection("Database")] attribute. All classes in the collection
    /// share one fixture instance, so the constructor runs once and they run one after another.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
