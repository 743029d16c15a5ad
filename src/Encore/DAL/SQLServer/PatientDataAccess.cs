/*
 * Stores and reads patients and their notes, contacts, questionnaires and interactions. A patient
 * row shares its id with a Person row that holds the names, so queries join Patient pa to Person p
 * on that id, and AddPatient inserts the person first to obtain it. VisiblePatients expresses
 * which patients a user may see; GetPatientList and NotificationDataAccess combine it with @userId
 * and @companyId parameters. Missing foreign keys are stored as NULL and read back as 0, an empty
 * Physician or DateTime.MinValue. Methods open their own connections, and GetPatientDetail also
 * calls OfficeDataAccess and UserDataAccess.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of patients, their notes, contacts, questionnaires and interactions. A patient's id is the id of its person.
    /// </summary>
    public class PatientDataAccess : IPatientDataAccess
    {
        #region Fields

        /// <summary>How long an auto bi-level (AutoIQ) trial runs.</summary>
        private const int AutoIQTrialDays = 30;

        /// <summary>
        /// The column set Dapper maps onto a PatientBrief; callers append their own WHERE and ORDER
        /// BY.
        /// </summary>
        private const string BriefSelect =
            "SELECT pa.PatientId AS PatientID, p.FirstName, p.LastName, pa.OfficeId, pa.ClinicianId, pa.IsActive FROM Patient pa JOIN Person p ON p.PersonId = pa.PatientId";

        /// <summary>
        /// Patient columns read by GetPatientDetail after the name columns and PCMLink.
        /// </summary>
        private const string PatientColumns =
            @"pa.PatientGuid, pa.CompanyId, pa.OfficeId, pa.ClinicianId, pa.IsActive, pa.FacilityPatientID, pa.BirthDate, pa.Gender, pa.MaritalStatus,
              pa.ContactPreference, pa.Street1, pa.Street2, pa.City, pa.State, pa.PostalCode, pa.Country, pa.HomePhone, pa.AlternatePhone, pa.Email,
              pa.TimeZoneOffset, pa.SleepDoctorId, pa.PcpId, pa.ReferringPhysicianId, pa.SleepLabId";

        private static EncoreIdentity Identity
        {
            // The current user's identity, read on each use; GetPatientList takes its user and
            // company ids from here.
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentIdentity; }
        }

        #endregion

        /// <summary>
        /// The condition on patient pa that a user (@userId of company @companyId) sees the patient under the search type.
        /// </summary>
        internal static string VisiblePatients(PatientSearchType searchType)
        {
            // The returned SQL expects Patient to be aliased pa, and expects @companyId and
            // @userId to be bound. Any search type other than these two sees every patient of the
            // company.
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

        #region Patients

        public void AddPatient(Patient patient, int companyId)
        {
            // The guid is set on the caller's object before anything is stored.
            patient.PatientGuid = Guid.NewGuid();
            // the person, the patient and its details are stored together or not at all
            using (DALTransaction transaction = new DALTransaction())
            {
                transaction.BeginTransaction();
                using (SqliteConnection connection = EncoreDatabase.Open())
                {
                    // The new PersonId becomes the PatientID, so the person and the patient share
                    // one id; it is also copied into AssociatedPerson.
                    patient.PatientID = connection.ExecuteScalar<int>(
                        "INSERT INTO Person (CompanyId, FirstName, MiddleName, LastName) VALUES (@companyId, @FirstName, @MiddleName, @LastName) RETURNING PersonId",
                        new { companyId, patient.FirstName, patient.MiddleName, patient.LastName });
                    patient.AssociatedPerson.Id = patient.PatientID;
                    // Only the keys, the company and the office go in here, so patient.Office must
                    // be set. The remaining columns are written by UpdatePatient.
                    connection.Execute(
                        @"INSERT INTO Patient (PatientId, PatientGuid, CompanyId, OfficeId, Created) VALUES (@PatientID, @PatientGuid, @companyId, @officeId, datetime('now'))",
                        new { patient.PatientID, patient.PatientGuid, companyId, officeId = patient.Office.Id });
                }
                // Runs before CommitTransaction, within the same DALTransaction block as the
                // inserts.
                UpdatePatient(patient);
                transaction.CommitTransaction();
            }
        }

        public void UpdatePatient(Patient patient)
        {
            // A patient without an address gets an empty AddressDC, so every address column is
            // written as null.
            AddressDC address = patient.PatientAddress ?? new AddressDC();
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Two statements in one call: names go to Person and everything else to Patient.
                // Sentinels become NULL: a clinician or sleep lab id of 0, and a physician id of
                // -1. For example, a PrimaryCarePhysician whose AssociatedPerson.Id is -1 clears
                // PcpId. BirthDate is stored without its time of day. Office, SleepDoctor,
                // PrimaryCarePhysician and ReferringPhysician, each physician with its
                // AssociatedPerson, must be non-null.
                connection.Execute(
                    @"UPDATE Person SET FirstName = @FirstName, MiddleName = @MiddleName, LastName = @LastName WHERE PersonId = @PatientID;
                      UPDATE Patient SET OfficeId = @officeId, ClinicianId = NULLIF(@ClinicianId, 0), IsActive = @IsActive, FacilityPatientID = @FacilityPatientID,
                             BirthDate = @BirthDate, Gender = @Gender, MaritalStatus = @MaritalStatus, ContactPreference = @ContactPreference,
                             Street1 = @Street1, Street2 = @Street2, City = @City, State = @State, PostalCode = @PostalCode, Country = @Country,
                             HomePhone = @HomePhone, AlternatePhone = @AlternatePhone, Email = @Email, TimeZoneOffset = @PatientTimeZoneOffset,
                             SleepDoctorId = NULLIF(@sleepDoctorId, -1), PcpId = NULLIF(@pcpId, -1), ReferringPhysicianId = NULLIF(@referringId, -1),
                             SleepLabId = NULLIF(@SleepLabId, 0)
                      WHERE PatientId = @PatientID;",
                    new
                    {
                        patient.PatientID, patient.FirstName, patient.MiddleName, patient.LastName, officeId = patient.Office.Id, patient.ClinicianId,
                        patient.IsActive, patient.FacilityPatientID, BirthDate = patient.BirthDate.Date, patient.Gender, patient.MaritalStatus,
                        patient.ContactPreference, address.Street1, address.Street2, address.City, address.State, address.PostalCode, address.Country,
                        patient.HomePhone, patient.AlternatePhone, patient.Email, patient.PatientTimeZoneOffset,
                        sleepDoctorId = patient.SleepDoctor.AssociatedPerson.Id, pcpId = patient.PrimaryCarePhysician.AssociatedPerson.Id,
                        referringId = patient.ReferringPhysician.AssociatedPerson.Id, patient.SleepLabId
                    });
            }
        }

        public void SetPatientActive(int patientId, bool active)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Patient SET IsActive = @active WHERE PatientId = @patientId", new { patientId, active });
            }
        }

        public void SetPatientPhoto(int patientId, byte[] photo)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Patient SET Photo = @photo WHERE PatientId = @patientId", new { patientId, photo });
            }
        }

        public byte[] GetPatientPhoto(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Null when the patient has no photo or does not exist.
                return connection.ExecuteScalar<byte[]>("SELECT Photo FROM Patient WHERE PatientId = @patientId", new { patientId });
            }
        }

        public Patient GetPatientDetail(int patientId, string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The patient must belong to the company of the named user. If it does not, or the
                // id is unknown, no row comes back and the method returns null. PCMLink is 1 when
                // the patient has any SleepMapperLink row.
                dynamic row = connection.QuerySingleOrDefault(
                    "SELECT p.FirstName, p.MiddleName, p.LastName, EXISTS (SELECT 1 FROM SleepMapperLink WHERE PatientId = pa.PatientId) AS PCMLink, " + PatientColumns +
                    @" FROM Patient pa JOIN Person p ON p.PersonId = pa.PatientId
                       WHERE pa.PatientId = @patientId AND pa.CompanyId = (SELECT CompanyId FROM Users WHERE UserName = @userName)",
                    new { patientId, userName });
                if (row == null)
                {
                    return null;
                }
                // Values arrive in SQLite's raw shapes: guids and dates as text, flags as
                // integers. A NULL clinician or sleep lab becomes 0, the reverse of
                // UpdatePatient's NULLIF, and a NULL birth date becomes DateTime.MinValue.
                Patient patient = new Patient
                {
                    PatientID = patientId,
                    PatientGuid = Guid.Parse((string)row.PatientGuid),
                    FacilityPatientID = row.FacilityPatientID,
                    BirthDate = row.BirthDate != null ? DateTime.Parse((string)row.BirthDate, CultureInfo.InvariantCulture) : DateTime.MinValue,
                    Gender = row.Gender,
                    MaritalStatus = row.MaritalStatus,
                    ContactPreference = row.ContactPreference,
                    PatientAddress = new AddressDC { Street1 = row.Street1, Street2 = row.Street2, City = row.City, State = row.State, PostalCode = row.PostalCode, Country = row.Country },
                    HomePhone = row.HomePhone,
                    AlternatePhone = row.AlternatePhone,
                    Email = row.Email,
                    ClinicianId = row.ClinicianId != null ? (int)row.ClinicianId : 0,
                    SleepLabId = row.SleepLabId != null ? (int)row.SleepLabId : 0,
                    PatientTimeZoneOffset = (double)row.TimeZoneOffset,
                    IsActive = row.IsActive != 0,
                    PCMLink = row.PCMLink != 0
                };
                patient.AssociatedPerson = new Person { Id = patientId, FirstName = row.FirstName, MiddleName = row.MiddleName, LastName = row.LastName };
                // The office is loaded on its own connection, and its time zone is then set from
                // the patient's offset, not from an office value.
                patient.Office = new OfficeDataAccess().GetOfficeInfo((int)row.OfficeId);
                patient.Office.TimeZone = new EncoreTimeZone { TimeZoneOffset = patient.PatientTimeZoneOffset };
                patient.AssociatedPerson.PersonsOffice = patient.Office;
                // Each physician id may be NULL; PhysicianOf turns that into an empty Physician.
                patient.SleepDoctor = PhysicianOf(connection, row.SleepDoctorId);
                patient.PrimaryCarePhysician = PhysicianOf(connection, row.PcpId);
                patient.ReferringPhysician = PhysicianOf(connection, row.ReferringPhysicianId);
                return patient;
            }
        }

        private static Physician PhysicianOf(SqliteConnection connection, object physicianId)
        {
            // Convert.ToInt32 turns the boxed column value into an int. A null id and an id with
            // no matching physician both yield a new, empty Physician, so callers need not check
            // for null.
            return physicianId == null ? new Physician()
                : UserDataAccess.QueryPhysicians(connection, "WHERE ph.PersonId = @id", new { id = Convert.ToInt32(physicianId) }).SingleOrDefault() ?? new Physician();
        }

        public PatientDemographics GetPatientDemographics(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // One query collects everything for the demographics. LEFT JOINs keep the patient
                // row when the clinician, PCP, sleep doctor, sleep lab or office is missing,
                // leaving those fields null. Physician details come from aliases ch, pch and sdh.
                // The Mask subquery names the current mask prescription with the highest
                // PrescriptionId.
                dynamic row = connection.QuerySingleOrDefault(
                    @"SELECT pa.PatientGuid, pa.FacilityPatientID, p.FirstName, p.MiddleName, p.LastName, pa.BirthDate, pa.Gender, pa.MaritalStatus,
                             pa.ContactPreference, pa.Street1, pa.Street2, pa.City, pa.State, pa.PostalCode, pa.Country, pa.HomePhone, pa.AlternatePhone,
                             pa.Email, pa.TimeZoneOffset, cp.FirstName AS ClinicianFirstName, cp.LastName AS ClinicianLastName,
                             pcp.FirstName AS PcpFirstName, pcp.LastName AS PcpLastName, sd.FirstName AS SleepDoctorFirstName,
                             sd.LastName AS SleepDoctorLastName, sl.Name AS SleepLab, o.Name AS FacilityName, o.Address AS FacilityAddress,
                             o.City AS FacilityCity, o.State AS FacilityState, o.PostalCode AS FacilityPostalCode, o.Logo, pa.Photo,
                             ch.Title AS ClinicianTitle, pch.Title AS PcpTitle, pch.Phone AS PcpPhone, sdh.Title, sdh.GroupPractice,
                             sdh.Street1 AS SdStreet1, sdh.Street2 AS SdStreet2, sdh.City AS SdCity, sdh.State AS SdState,
                             sdh.PostalCode AS SdPostal, sdh.Country AS SdCountry, sdh.Email AS SdEmail, sdh.Fax, sdh.Phone,
                             (SELECT l.Name FROM MaskPrescription m JOIN ListItem l ON l.ListItemId = m.MaskId
                              WHERE m.PatientId = pa.PatientId AND m.IsCurrent = 1 ORDER BY m.PrescriptionId DESC) AS Mask
                      FROM Patient pa JOIN Person p ON p.PersonId = pa.PatientId
                      LEFT JOIN Person cp ON cp.PersonId = pa.ClinicianId
                      LEFT JOIN Person pcp ON pcp.PersonId = pa.PcpId
                      LEFT JOIN Person sd ON sd.PersonId = pa.SleepDoctorId
                      LEFT JOIN Physician ch ON ch.PersonId = pa.ClinicianId
                      LEFT JOIN Physician pch ON pch.PersonId = pa.PcpId
                      LEFT JOIN Physician sdh ON sdh.PersonId = pa.SleepDoctorId
                      LEFT JOIN SleepLab sl ON sl.SleepLabId = pa.SleepLabId
                      LEFT JOIN Office o ON o.OfficeId = pa.OfficeId
                      WHERE pa.PatientId = @patientId",
                    new { patientId });
                // An unknown patient id gives null.
                if (row == null)
                {
                    return null;
                }
                // Gender, marital status and contact preference are stored as text and parsed into
                // enums. The unaliased sleep doctor columns Title, GroupPractice, Fax and Phone
                // fill the SleepDoctor fields.
                return new PatientDemographics
                {
                    PatientGUID = Guid.Parse((string)row.PatientGuid),
                    FacilityPatientID = row.FacilityPatientID,
                    FirstName = row.FirstName,
                    MiddleName = row.MiddleName,
                    LastName = row.LastName,
                    BirthDate = row.BirthDate != null ? DateTime.Parse((string)row.BirthDate, CultureInfo.InvariantCulture) : DateTime.MinValue,
                    Gender = ParseOrDefault<GenderType>(row.Gender),
                    MaritalStatus = ParseOrDefault<MaritalStatusType>(row.MaritalStatus),
                    PreferredContactMethod = ParseOrDefault<PreferredContactMethods>(row.ContactPreference),
                    Address = row.Street1,
                    Address2 = row.Street2,
                    City = row.City,
                    State = row.State,
                    PostalCode = row.PostalCode,
                    Country = row.Country,
                    HomePhone = row.HomePhone,
                    AlternatePhone = row.AlternatePhone,
                    Email = row.Email,
                    TimeZoneOffset = (double)row.TimeZoneOffset,
                    ClinicianFirstName = row.ClinicianFirstName,
                    ClinicianLastName = row.ClinicianLastName,
                    PcpFirstName = row.PcpFirstName,
                    PcpLastName = row.PcpLastName,
                    SleepDoctorFirstName = row.SleepDoctorFirstName,
                    SleepDoctorLastName = row.SleepDoctorLastName,
                    SleepLab = row.SleepLab,
                    FacilityName = row.FacilityName,
                    FacilityAddress = row.FacilityAddress,
                    FacilityCity = row.FacilityCity,
                    FacilityState = row.FacilityState,
                    FacilityPostalCode = row.FacilityPostalCode,
                    FacilityLogo = row.Logo,
                    PatientPhoto = row.Photo,
                    ClinicianTitle = row.ClinicianTitle,
                    CurrentMaskDescription = row.Mask,
                    PcpPhone = row.PcpPhone,
                    PcpTitle = row.PcpTitle,
                    SleepDoctorTitle = row.Title,
                    SleepDoctorGroupPractice = row.GroupPractice,
                    SleepDoctorAddress1 = row.SdStreet1,
                    SleepDoctorAddress2 = row.SdStreet2,
                    SleepDoctorCity = row.SdCity,
                    SleepDoctorState = row.SdState,
                    SleepDoctorPostal = row.SdPostal,
                    SleepDoctorCountry = row.SdCountry,
                    SleepDoctorEmail = row.SdEmail,
                    SleepDoctorFax = row.Fax,
                    SleepDoctorPhone = row.Phone
                };
            }
        }

        private static T ParseOrDefault<T>(object value) where T : struct
        {
            T parsed;
            // Parses stored text without regard to case; null, or text that names no member, gives
            // default(T). The value must be null or a string, because the cast throws otherwise.
            return Enum.TryParse((string)value, true, out parsed) ? parsed : default(T);
        }

        public int GetPatientCompanyId(int patientID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Like the id lookups that follow, returns 0 when no row matches.
                return connection.ExecuteScalar<int>("SELECT CompanyId FROM Patient WHERE PatientId = @patientID", new { patientID });
            }
        }

        public int GetPatientIDByGuid(Guid patientGuid)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<int>("SELECT PatientId FROM Patient WHERE PatientGuid = @patientGuid", new { patientGuid });
            }
        }

        public int GetPatientIDByFacilityID(string facilityPatientId, int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The facility patient id is matched only within the given company.
                return connection.ExecuteScalar<int>("SELECT PatientId FROM Patient WHERE FacilityPatientID = @facilityPatientId AND CompanyId = @companyId",
                    new { facilityPatientId, companyId });
            }
        }

        public IList<PatientUsage> GetPatientList(PatientSearchType searchScope, FilterType searchFilter, object searchValue,
            out IDictionary<PatientSearchType, int> scopeCounts)
        {
            // A null search value becomes an empty string, so for the name filters LIKE '' || '%'
            // matches every name.
            string text = searchValue == null ? string.Empty : searchValue.ToString().Trim();
            string match;
            object value = text;
            switch (searchFilter)
            {
                case FilterType.Birthday:
                case FilterType.IssueDate:
                    // the facade hands dates on in the US format
                    DateTime date;
                    // For example, "3/7/1980" parses as March 7 and becomes "1980-03-07", the form
                    // SQLite's date() returns. Text that does not parse is compared as it is.
                    value = DateTime.TryParse(text, new CultureInfo(1033), DateTimeStyles.None, out date) ? date.ToString("yyyy-MM-dd") : text;
                    // Birthday compares the birth date and IssueDate compares the patient's
                    // Created date, both on the date part only.
                    match = searchFilter == FilterType.Birthday ? "date(pa.BirthDate) = @value" : "date(pa.Created) = @value";
                    break;
                case FilterType.FacilityPatientID:
                    match = "pa.FacilityPatientID = @value";
                    break;
                case FilterType.FirstName:
                    // Prefix match: "Sm" becomes LIKE 'Sm%', and SQLite's LIKE ignores ASCII case.
                    match = "p.FirstName LIKE @value || '%'";
                    break;
                default:
                    // Any other filter matches the last name by prefix.
                    match = "p.LastName LIKE @value || '%'";
                    break;
            }
            const string from = " FROM Patient pa JOIN Person p ON p.PersonId = pa.PatientId LEFT JOIN Office o ON o.OfficeId = pa.OfficeId WHERE ";
            // One parameter object serves both the counts and the list.
            var parameters = new { value, userId = Identity.UserId, companyId = Identity.CompanyId };
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Runs one count query for every PatientSearchType value, so the caller can show a
                // count per scope. Only the returned list is limited to searchScope.
                scopeCounts = Enum.GetValues(typeof(PatientSearchType)).Cast<PatientSearchType>().ToDictionary(scope => scope,
                    scope => connection.ExecuteScalar<int>("SELECT COUNT(*)" + from + VisiblePatients(scope) + " AND " + match, parameters));
                // Ordered by last name, then first name, then id, so equal names keep a stable
                // order.
                return connection.Query<PatientUsage>(
                    "SELECT pa.PatientId AS PatientID, p.FirstName, p.LastName, pa.BirthDate, pa.FacilityPatientID, o.Name AS OfficeName, pa.IsActive" +
                    from + VisiblePatients(searchScope) + " AND " + match + " ORDER BY p.LastName, p.FirstName, pa.PatientId", parameters).ToList();
            }
        }

        public bool IsPatientStuckInAutoIQTrial(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // trialLength becomes "-30 days", so datetime('now', '-30 days') is the moment 30
                // days ago. The patient counts as stuck when the trial flag is set and the trial
                // started before that moment.
                return connection.ExecuteScalar<bool>(
                    "SELECT EXISTS (SELECT 1 FROM Patient WHERE PatientId = @patientId AND AutoBiLevelTrial = 1 AND AutoIQTrialStart < datetime('now', @trialLength))",
                    new { patientId, trialLength = "-" + AutoIQTrialDays + " days" });
            }
        }

        public Encore.EDI.DataContainers.EDIJobStatus? GetEDIStatusByPatientID(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Takes the status of the newest job mapped to this patient with entity type 1;
                // null when there is none.
                return connection.ExecuteScalar<Encore.EDI.DataContainers.EDIJobStatus?>(
                    @"SELECT j.Status FROM EDIEntityMapping m JOIN EDIPatientJob j ON j.JobId = m.JobId
                      WHERE m.EntityType = 1 AND m.EncoreId = @patientId ORDER BY j.JobId DESC LIMIT 1", new { patientId });
            }
        }

        public void GetPatientBiLevelTrialStatuses(int patientID, out bool forceBLTrial, out DateTime forceStartDate, out bool? autoBLTrial)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                dynamic row = connection.QuerySingleOrDefault(
                    "SELECT ForceBiLevelTrial, ForceBiLevelTrialStart, AutoBiLevelTrial FROM Patient WHERE PatientId = @patientID", new { patientID });
                // A missing patient yields false, DateTime.MinValue and null. autoBLTrial is also
                // null when its column is NULL, so it has three states.
                forceBLTrial = row != null && row.ForceBiLevelTrial != 0;
                forceStartDate = row != null && row.ForceBiLevelTrialStart != null ? DateTime.Parse((string)row.ForceBiLevelTrialStart, CultureInfo.InvariantCulture) : DateTime.MinValue;
                autoBLTrial = row != null && row.AutoBiLevelTrial != null ? row.AutoBiLevelTrial != 0 : (bool?)null;
            }
        }

        public string GetLastDeviceSNByPatient(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The serial number of the latest interaction that recorded one; null when none
                // did.
                return connection.ExecuteScalar<string>(
                    "SELECT SerialNumber FROM Interaction WHERE PatientId = @patientId AND SerialNumber IS NOT NULL ORDER BY InteractionId DESC LIMIT 1", new { patientId });
            }
        }

        public void SetBest30Compliance(int patientId, DateTime? start, DateTime? end, float percent)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Patient SET Best30Start = @start, Best30End = @end, Best30Percent = @percent WHERE PatientId = @patientId",
                    new { patientId, start, end, percent });
            }
        }

        #endregion

        #region Clinicians

        public IList<PatientBrief> GetPatientBriefByClinician(int clinicianId, PatientBriefFilterType filter)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // PatientBriefFilterType.All maps to null and drops the active filter. Active asks
                // for active patients, and any other value asks for inactive ones.
                return connection.Query<PatientBrief>(
                    BriefSelect + " WHERE pa.ClinicianId = @clinicianId AND (@active IS NULL OR pa.IsActive = @active) ORDER BY p.LastName, p.FirstName",
                    new { clinicianId, active = filter == PatientBriefFilterType.All ? (bool?)null : filter == PatientBriefFilterType.Active }).ToList();
            }
        }

        public void TransferPatient(int patientID, int originalClinician, int newClinician)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The patient moves only if its current clinician is originalClinician. Otherwise
                // no row changes and no error is raised.
                connection.Execute("UPDATE Patient SET ClinicianId = @newClinician WHERE PatientId = @patientID AND ClinicianId = @originalClinician",
                    new { patientID, originalClinician, newClinician });
            }
        }

        #endregion

        #region Notes, contacts, questionnaires and interactions

        public void AddNote(Note note)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The id from RETURNING is written back into the note.
                note.NoteId = connection.ExecuteScalar<int>(
                    "INSERT INTO PatientNote (PatientId, Text, CreatedBy, Created) VALUES (@PatientId, @Text, @CreatedBy, @Created) RETURNING NoteId", note);
            }
        }

        public IList<Note> GetNotes(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Newest first, with NoteId breaking ties between equal Created values.
                return connection.Query<Note>("SELECT NoteId, PatientId, Text, CreatedBy, Created FROM PatientNote WHERE PatientId = @patientId ORDER BY Created DESC, NoteId DESC",
                    new { patientId }).ToList();
            }
        }

        public void AddContact(ContactData contact)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                contact.ContactId = connection.ExecuteScalar<int>(
                    @"INSERT INTO PatientContact (PatientId, ContactTypeId, ContactReasonId, ContactDate, Comments, ContactedBy)
                      VALUES (@PatientID, @ContactTypeId, @ContactReasonId, @ContactDate, @Comments, @ContactedBy) RETURNING ContactId", contact);
            }
        }

        public IList<ContactData> GetContacts(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<ContactData>(
                    @"SELECT ContactId, PatientId AS PatientID, ContactTypeId, ContactReasonId, ContactDate, Comments, ContactedBy
                      FROM PatientContact WHERE PatientId = @patientId ORDER BY ContactDate DESC, ContactId DESC", new { patientId }).ToList();
            }
        }

        public void AddQuestionnaire(QuestionnaireData questionnaire, string questionnaireType)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Answers are stored as one comma-joined string, so answers 1, 3 and 2 become
                // "1,3,2". A null Answers makes string.Join throw.
                questionnaire.QuestionnaireId = connection.ExecuteScalar<int>(
                    @"INSERT INTO Questionnaire (PatientId, QuestionnaireType, DateTaken, Answers, Score)
                      VALUES (@PatientID, @questionnaireType, @DateTaken, @answers, @Score) RETURNING QuestionnaireId",
                    new { questionnaire.PatientID, questionnaireType, questionnaire.DateTaken, answers = string.Join(",", questionnaire.Answers), questionnaire.Score });
            }
        }

        public IList<InteractionData> GetInteractionReportsByPatient(int patientID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Newest first, with InteractionId breaking ties between equal times.
                return connection.Query<InteractionData>(
                    @"SELECT InteractionId, InteractionGuid, PatientId, InteractionType, InteractionTime, UserName FROM Interaction
                      WHERE PatientId = @patientID ORDER BY InteractionTime DESC, InteractionId DESC", new { patientID }).ToList();
            }
        }

        public void GetInteractionOwnerInformation(Guid interactionGuid, out int patientId, out int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                dynamic row = connection.QuerySingleOrDefault(
                    "SELECT i.PatientId, pa.CompanyId FROM Interaction i JOIN Patient pa ON pa.PatientId = i.PatientId WHERE i.InteractionGuid = @interactionGuid",
                    new { interactionGuid });
                // An unknown guid gives 0 for both the patient and the company.
                patientId = row != null ? (int)row.PatientId : 0;
                companyId = row != null ? (int)row.CompanyId : 0;
            }
        }

        #endregion
    }
}
