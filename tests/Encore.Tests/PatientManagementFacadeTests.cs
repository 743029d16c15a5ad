/*
 * Checks the patient-management and patient-history facades, with a few user-management calls,
 * against the shared database. Every test except the last signs in as admin of a new company, so
 * patient lists, searches and scope counts start from known contents, and creates patients through
 * DatabaseFixture.AddPatient. Changes are read back through the facades, and audit rows are
 * counted per patient with raw SQL. Some rows (interactions, HL7 settings, patient groups, trial
 * flags) are written with SQL directly before the facade reads them. Refused input is checked by
 * the ordered keys of the returned results, and a support user is expected to be refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Insurance;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.Exception;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;

namespace Encore.Tests
{
    [Collection("Database")]
    public class PatientManagementFacadeTests
    {
        /// <summary>
        /// Counts audit entries by action and PatientId only.
        /// </summary>
        private static int AuditCount(UserAction action, int patientId)
        {
            return DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE UserAction = @action AND PatientId = @patientId",
                new { action = (int)action, patientId });
        }

        /// <summary>
        /// Adds a physician that has only a first and last name through the list facade. It asserts
        /// the add succeeded and returns the id written back into the associated person.
        /// </summary>
        private static int AddPhysician(string lastName)
        {
            Physician physician = new Physician { AssociatedPerson = new Person { FirstName = "Ann", LastName = lastName } };
            Assert.True(ListManagementFacade.AddPhysician(physician).IsValid);
            return physician.AssociatedPerson.Id;
        }

        [Fact]
        public void PatientsAreSavedChangedAndActivatedWithAudit()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            // The new admin's user id is used below as the patient's clinician.
            int userId = SecurityFacade.CurrentIdentity.UserId;
            Patient patient = DatabaseFixture.AddPatient();
            int id = patient.PatientID;
            // AddPatient already leaves one AdministrationPatientAdded entry for the new patient.
            Assert.Equal(1, AuditCount(UserAction.AdministrationPatientAdded, id));

            Patient stored = PatientManagementFacade.GetPatientDetails(id);
            Assert.Equal(patient.LastName, stored.LastName);
            // The birth date is the fixed value that AddPatient gives every patient.
            Assert.Equal(new DateTime(1960, 5, 17), stored.BirthDate);
            stored.PatientAddress.City = "Erie";
            stored.FacilityPatientID = "MRN-77";
            int doctor = AddPhysician("Sleepwell");
            ValidationResults results;
            // UpdatePatient reports success as a bool and broken rules through results. Here it
            // gets no settings, the new physician as sleep doctor, 0 for the fourth argument and
            // the admin as clinician.
            Assert.True(PatientManagementFacade.UpdatePatient(stored, null, doctor, 0, userId, out results));
            stored = PatientManagementFacade.GetPatientDetails(id);
            Assert.Equal("Erie", stored.PatientAddress.City);
            Assert.Equal("Sleepwell", stored.SleepDoctor.AssociatedPerson.LastName);
            // The clinician id passed to UpdatePatient is stored on the patient.
            Assert.Equal(userId, stored.ClinicianId);
            Assert.Equal(1, AuditCount(UserAction.AdministrationPatientEdited, id));

            // Deactivating and then reactivating each writes its own audit action.
            PatientManagementFacade.DeactivatePatient(id);
            Assert.False(PatientManagementFacade.GetPatientDetails(id).IsActive);
            PatientManagementFacade.ActivatePatient(id);
            Assert.True(PatientManagementFacade.GetPatientDetails(id).IsActive);
            byte[] photo = { 1, 2, 3, 4 };
            PatientManagementFacade.SetPatientPhoto(id, photo);
            // GetPatientPhoto returns an object, so it is cast to byte[] to compare the contents.
            Assert.Equal(photo, (byte[])PatientManagementFacade.GetPatientPhoto(id));
            Assert.Equal(1, AuditCount(UserAction.AdministrationPatientInactivated, id));
            Assert.Equal(1, AuditCount(UserAction.AdministrationPatientActivated, id));
            // Two edit entries: one from UpdatePatient and, since activation changes have their
            // own actions, one from SetPatientPhoto.
            Assert.Equal(2, AuditCount(UserAction.AdministrationPatientEdited, id));
        }

        [Fact]
        public void BrokenPatientRulesComeBackAndNothingIsStored()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            Patient existing = DatabaseFixture.AddPatient();
            existing.FacilityPatientID = "MRN-1";
            ValidationResults results;
            // Gives the existing patient facility id MRN-1 first, so the new patient below
            // duplicates it.
            Assert.True(PatientManagementFacade.UpdatePatient(existing, null, 0, 0, 0, out results));
            // Blank first name, no last name, a birth date of tomorrow, and the duplicated
            // facility id.
            Patient patient = new Patient { FirstName = " ", BirthDate = DateTime.Today.AddDays(1), FacilityPatientID = "MRN-1" };
            // The office id is set to 1, yet the expected keys still include errOfficeRequired.
            patient.Office.Id = 1;

            Assert.False(PatientManagementFacade.SavePatient(patient, null, out results));
            // Five rules are broken, and they are reported in this order.
            Assert.Equal(new[] { "errPatientFirstNameRequired", "errPatientLastNameRequired", "errPatientBirthDateInvalid", "errOfficeRequired", "errFacilityPatientIDExists" },
                results.Select(r => r.Key));
            IDictionary<PatientSearchType, int> counts;
            // An empty search over all patients finds only the existing patient, so the refused
            // one was not saved.
            Assert.Single(PatientManagementFacade.FindPatients(string.Empty, PatientSearchType.AllPatients, FilterType.LastName, out counts));
        }

        [Fact]
        public void PatientsAreReadByIdGuidAndFacilityId()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            // Passing the admin's user id makes the admin this patient's clinician.
            Patient patient = DatabaseFixture.AddPatient(SecurityFacade.CurrentIdentity.UserId);
            int id = patient.PatientID;
            patient.FacilityPatientID = "MRN-9";
            EntitySettings settings = new EntitySettings();
            // Hour 18 is set at patient level with entity id 0, and UpdatePatient attaches it to
            // this patient.
            settings.AddOrUpdateEntitySetting(18, 0, EntitySettingDefinitions.PatientStartOfDayHour, EntityHierarchyLevel.Patient);
            ValidationResults results;
            Assert.True(PatientManagementFacade.UpdatePatient(patient, settings, 0, 0, SecurityFacade.CurrentIdentity.UserId, out results));

            PatientDemographics demographics = PatientManagementFacade.GetPatientDemographics(id);
            Assert.Equal(patient.LastName, demographics.LastName);
            // The clinician is the admin, whose person record is expected to have first name
            // "Test".
            Assert.Equal("Test", demographics.ClinicianFirstName);
            // A new company's office is expected to be named "Head Office".
            Assert.Equal("Head Office", demographics.FacilityName);
            Assert.Equal(18, demographics.StartOfDayHour);
            Assert.Equal(patient.PatientGuid, PatientManagementFacade.GetPatientSummary(id).PatientGUID);
            Assert.Equal(18, PatientManagementFacade.GetEntitySettings(id).GetSettingByDefinition(EntitySettingDefinitions.PatientStartOfDayHour).GetValue<int>());
            // With patient id 0 there is no patient-level value, so the setting comes from
            // Application level.
            Assert.Equal(EntityHierarchyLevel.Application, PatientManagementFacade.GetEntitySettings(0).GetSettingByDefinition(EntitySettingDefinitions.PatientStartOfDayHour).Level);

            Assert.Equal(id, PatientManagementFacade.GetPatientIdByGuid(patient.PatientGuid));
            // The display name is expected to be "Pat " plus the last name.
            Assert.Equal("Pat " + patient.LastName, PatientManagementFacade.GetPatientNameByGuid(patient.PatientGuid));
            Assert.Equal("Pat " + patient.LastName, PatientManagementFacade.GetPatientNameById(id));
            // The UUID lookup returns the facility patient id that was set above.
            Assert.Equal("MRN-9", PatientManagementFacade.GetPatientUUIDByPatientId(id));
            Assert.Equal(id, PatientManagementFacade.GetPatientIDByFacilityID("MRN-9"));
            Assert.Equal(companyId, PatientManagementFacade.GetPatientCompanyID(id));
            Assert.Equal(SecurityFacade.CurrentIdentity.OfficeId, PatientManagementFacade.GetOfficeIDFromPatient(id));

            Guid interaction = Guid.NewGuid();
            // The interaction row is inserted with SQLite's datetime('now'), so
            // GetInteractionOwnerInformation has a row to resolve.
            DatabaseFixture.Sql<int>("INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime) VALUES (@interaction, @id, 'TherapyData', datetime('now'))",
                new { interaction = interaction.ToString(), id });
            int ownerPatient, ownerCompany;
            PatientManagementFacade.GetInteractionOwnerInformation(interaction, out ownerPatient, out ownerCompany);
            Assert.Equal(new[] { id, companyId }, new[] { ownerPatient, ownerCompany });

            // A fresh patient is not stuck in the trial.
            Assert.False(PatientManagementFacade.IsPatientStuckInAutoIQTrial(id));
            // Setting the trial flag with a start 31 days back makes the patient count as stuck.
            DatabaseFixture.Sql<int>("UPDATE Patient SET AutoBiLevelTrial = 1, AutoIQTrialStart = datetime('now', '-31 days') WHERE PatientId = @id", new { id });
            Assert.True(PatientManagementFacade.IsPatientStuckInAutoIQTrial(id));
            // Recording a view is audited as ViewedPatientMonthly.
            PatientManagementFacade.AuditPatientViewed(id);
            Assert.Equal(1, AuditCount(UserAction.ViewedPatientMonthly, id));
        }

        [Fact]
        public void FindPatientsFiltersByNameDateAndIdAndCountsEachScope()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            // One patient has the admin as clinician and the other does not, which makes the scope
            // counts differ.
            Patient mine = DatabaseFixture.AddPatient(SecurityFacade.CurrentIdentity.UserId);
            Patient other = DatabaseFixture.AddPatient();
            mine.FacilityPatientID = "MRN-5";
            ValidationResults results;
            Assert.True(PatientManagementFacade.UpdatePatient(mine, null, 0, 0, SecurityFacade.CurrentIdentity.UserId, out results));
            IDictionary<PatientSearchType, int> counts;

            // A ten-character prefix of the other patient's last name is expected to match only
            // that patient.
            Assert.Equal(other.PatientID, PatientManagementFacade.FindPatients(other.LastName.Substring(0, 10), PatientSearchType.AllPatients, FilterType.LastName, out counts).Single().PatientID);
            // "Pa" matches the first name of both patients.
            Assert.Equal(2, PatientManagementFacade.FindPatients("Pa", PatientSearchType.AllPatients, FilterType.FirstName, out counts).Count);
            // The counts come from the last search: 2 patients in all, 1 assigned to the admin,
            // and 0 in patient groups because none exist.
            Assert.Equal(2, counts[PatientSearchType.AllPatients]);
            Assert.Equal(1, counts[PatientSearchType.MyPatients]);
            Assert.Equal(0, counts[PatientSearchType.PatientGroupPatients]);
            // A written-out birthday matches both patients, while the next day in ISO form matches
            // none.
            Assert.Equal(2, PatientManagementFacade.FindPatients("May 17, 1960", PatientSearchType.AllPatients, FilterType.Birthday, out counts).Count);
            Assert.Empty(PatientManagementFacade.FindPatients("1960-05-18", PatientSearchType.AllPatients, FilterType.Birthday, out counts));
            // The issue date of both new patients is today in UTC, so today's date in ISO form
            // matches both.
            Assert.Equal(2, PatientManagementFacade.FindPatients(DateTime.UtcNow.ToString("yyyy-MM-dd"), PatientSearchType.AllPatients, FilterType.IssueDate, out counts).Count);
            Assert.Equal(mine.PatientID, PatientManagementFacade.FindPatients("MRN-5", PatientSearchType.AllPatients, FilterType.FacilityPatientID, out counts).Single().PatientID);
        }

        [Fact]
        public void PickListsOfThePatientForm()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            string admin = SecurityFacade.CurrentIdentity.Name;
            int physician = AddPhysician("Primary");
            ListManagementFacade.AddSleepLab(new Office { FacilityName = "Night Lab" });
            ListManagementFacade.AddInsuranceProvider(new InsurancePlan { Name = "Blue Plan" });
            // AddUser returns the new clinician's user name.
            string clinician = DatabaseFixture.AddUser("Clinic#2026", EncoreRoleType.Clinician, companyId, SecurityFacade.CurrentIdentity.OfficeId);

            // The one physician appears both as a primary care physician and as a sleep doctor.
            Assert.Equal(physician, PatientManagementFacade.GetPrimaryCarePhysicianList().Single().DataID);
            Assert.Equal(physician, PatientManagementFacade.GetSleepDoctorsList().Single().DataID);
            Assert.Equal("Night Lab", PatientManagementFacade.GetSleepLabsList().Single().Name);
            Assert.Equal("Blue Plan", PatientManagementFacade.GetInsuranceProvidersList().Single().Name);
            // The placeholders are filled from the clinician's person, giving "Test" plus the user
            // name. Only that clinician is listed, not the admin.
            Assert.Equal("Test " + clinician, PatientManagementFacade.GetCliniciansList("%FirstName% %LastName%").Single().DataValue);
            // The company's only DME office is its Head Office.
            Assert.Equal("Head Office", PatientManagementFacade.GetDMEOfficesList().Single().FacilityName);
            Assert.Equal("Head Office", PatientManagementFacade.GetOfficeInfo(SecurityFacade.CurrentIdentity.OfficeId).FacilityName);
            Assert.Equal("Head Office", PatientManagementFacade.GetOfficeforUser(clinician).FacilityName);
            // A clinician user maps to a non-zero clinician id, and the admin maps to 0.
            Assert.NotEqual(0, PatientManagementFacade.GetClinicianforUser(clinician));
            Assert.Equal(0, PatientManagementFacade.GetClinicianforUser(admin));
            // The admin's person record holds the user name as its last name.
            Assert.Equal(admin, PatientManagementFacade.GetPersonByUserId(SecurityFacade.CurrentIdentity.UserId).LastName);
        }

        [Fact]
        public void NotesAreValidatedStoredAndRead()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            int id = DatabaseFixture.AddPatient().PatientID;

            // Empty text and text of 2001 characters each break exactly one rule.
            Assert.Equal(new[] { "errNoteTextRequired" }, PatientManagementFacade.AddNote(new Note { PatientId = id, Text = "" }).Select(r => r.Key));
            Assert.Equal(new[] { "errNoteTooLong" }, PatientManagementFacade.AddNote(new Note { PatientId = id, Text = new string('x', 2001) }).Select(r => r.Key));
            Assert.True(PatientManagementFacade.AddNote(new Note { PatientId = id, Text = "Called about mask fit." }).IsValid);

            Note note = PatientManagementFacade.GetNotes(id).Single();
            Assert.Equal("Called about mask fit.", note.Text);
            // CreatedBy is filled from the signed-in user's name.
            Assert.Equal(SecurityFacade.CurrentIdentity.Name, note.CreatedBy);
            Assert.Equal(1, AuditCount(UserAction.AdministrationPatientNoteCreated, id));
        }

        [Fact]
        public void QuestionnairesAreScoredAndIncompleteOnesRejected()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            int id = DatabaseFixture.AddPatient().PatientID;
            ValidationResults results;

            // Thirty answers of 3, with the last one set to 0.
            FOSQData fosq = new FOSQData { PatientID = id, DateTaken = DateTime.Today, Answers = Enumerable.Repeat(3, 30).ToArray() };
            fosq.Answers[29] = 0;
            Assert.True(PatientManagementFacade.Add30QuestionnaireFOSQ(fosq, out results));
            // The computed score is written back into the questionnaire object, and 15 is expected
            // here.
            Assert.Equal(15, fosq.Score);
            ShortFOSQData shortFosq = new ShortFOSQData { PatientID = id, DateTaken = DateTime.Today, Answers = new[] { 4, 2, 4, 4, 4, 4, 2, 2, 2, 4 } };
            Assert.True(PatientManagementFacade.Add10QuestionnaireFOSQ(shortFosq, out results));
            // The score is compared to 3 decimal places.
            Assert.Equal(17, shortFosq.Score, 3);
            ESSData ess = new ESSData { PatientID = id, DateTaken = DateTime.Today, Answers = new[] { 3, 2, 1, 0, 3, 2, 1, 0 } };
            Assert.True(PatientManagementFacade.AddESSQuestionnaire(ess, out results));
            // The eight answers sum to 3+2+1+0+3+2+1+0 = 12, which matches the expected score.
            Assert.Equal(12, ess.Score);
            // Saving an ESS questionnaire writes a ViewedPatientESS audit entry.
            Assert.Equal(1, AuditCount(UserAction.ViewedPatientESS, id));

            // Two answers are too few for an ESS questionnaire, so only errQuestionnaireIncomplete
            // is reported.
            Assert.False(PatientManagementFacade.AddESSQuestionnaire(new ESSData { PatientID = id, Answers = new[] { 1, 2 } }, out results));
            Assert.Equal("errQuestionnaireIncomplete", results.Single().Key);
            // An answer of 5 on every question is out of range.
            Assert.False(PatientManagementFacade.Add10QuestionnaireFOSQ(new ShortFOSQData { PatientID = id, Answers = Enumerable.Repeat(5, 10).ToArray() }, out results));
            Assert.Equal("errQuestionnaireAnswerOutOfRange", results.Single().Key);
            // Thirty zero answers are also refused; their rule keys are not checked.
            Assert.False(PatientManagementFacade.Add30QuestionnaireFOSQ(new FOSQData { PatientID = id, Answers = new int[30] }, out results));
            // Only the three accepted questionnaires are stored.
            Assert.Equal(3, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM Questionnaire WHERE PatientId = @id", new { id }));
        }

        [Fact]
        public void ContactsAndHistoryOfAPatient()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int id = DatabaseFixture.AddPatient().PatientID;
            // The new company's contact lists start empty, so after these saves each list holds
            // exactly the one item added.
            ListManagementFacade.SaveList(new List<EncoreListItem> { new EncoreListItem { Name = "Phone", IsActive = true } }, ListTypes.ContactTypeList);
            ListManagementFacade.SaveList(new List<EncoreListItem> { new EncoreListItem { Name = "Resupply", IsActive = true } }, ListTypes.ContactReasonList);
            // Adds a clinician so that GetClinicians has exactly one entry.
            DatabaseFixture.AddUser("Clinic#2026", EncoreRoleType.Clinician, companyId, SecurityFacade.CurrentIdentity.OfficeId);
            int type = PatientHistoryFacade.GetContactTypes().Single().DataID;
            int reason = PatientHistoryFacade.GetContactReasons().Single().DataID;

            // Swapping the type and reason ids makes both invalid, and a date two days ahead
            // breaks the date rule. The three keys come in this order.
            Assert.Equal(new[] { "errContactTypeInvalid", "errContactReasonInvalid", "errContactDateInvalid" },
                PatientHistoryFacade.AddContact(new ContactData { PatientID = id, ContactTypeId = reason, ContactReasonId = type, ContactDate = DateTime.UtcNow.AddDays(2) }).Select(r => r.Key));
            // A contact one hour in the past with valid ids is accepted and audited as
            // PatientContacted.
            Assert.True(PatientHistoryFacade.AddContact(new ContactData { PatientID = id, ContactTypeId = type, ContactReasonId = reason, ContactDate = DateTime.UtcNow.AddHours(-1), Comments = "Ordered filters" }).IsValid);
            Assert.Equal("Ordered filters", PatientHistoryFacade.GetPatientContacts(id).Single().Comments);
            Assert.Equal(1, AuditCount(UserAction.PatientContacted, id));
            Assert.Single(PatientHistoryFacade.GetClinicians());

            // An interaction of type 'Prescription' is inserted directly for the patient.
            DatabaseFixture.Sql<int>("INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime) VALUES (@guid, @id, 'Prescription', datetime('now'))",
                new { guid = Guid.NewGuid().ToString(), id });
            InteractionData interaction = PatientHistoryFacade.GetInteractionReportsByPatient(id).Single();
            Assert.Equal("Prescription", interaction.InteractionType);

            // With no HL7 rows yet, HL7 is off and the interaction is not pending.
            Assert.False(PatientHistoryFacade.SystemHasHL7Enabled());
            Assert.False(PatientHistoryFacade.IsInteractionPending(interaction.InteractionId));
            // Enables HL7 for this company and marks the interaction as pending.
            DatabaseFixture.Sql<int>("INSERT INTO HL7Settings (CompanyId, HL7Enabled) VALUES (@companyId, 1); INSERT INTO HL7PendingInteraction (InteractionId) VALUES (@interactionId)",
                new { companyId, interactionId = interaction.InteractionId });
            Assert.True(PatientHistoryFacade.SystemHasHL7Enabled());
            // The patient facade reports the same HL7 state as the history facade.
            Assert.True(PatientManagementFacade.SystemHasHL7Enabled());
            Assert.True(PatientHistoryFacade.IsInteractionPending(interaction.InteractionId));
        }

        [Fact]
        public void PatientsAreAssignedToCliniciansAndGroups()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int userId = SecurityFacade.CurrentIdentity.UserId;
            // Looks up the new clinician's user id by the user name that AddUser returned.
            int other = DatabaseFixture.Sql<int>("SELECT UserId FROM Users WHERE UserName = @name", new { name = DatabaseFixture.AddUser("Clinic#2026", EncoreRoleType.Clinician, companyId, SecurityFacade.CurrentIdentity.OfficeId) });
            Patient patient = DatabaseFixture.AddPatient(userId);
            // A second patient of the admin is deactivated right after it is added.
            PatientManagementFacade.DeactivatePatient(DatabaseFixture.AddPatient(userId).PatientID);

            // The All filter counts both of the admin's patients, while Active gives only the one
            // still active.
            Assert.Equal(2, UserManagementFacade.GetPatientBriefByClinician(userId, PatientBriefFilterType.All).Count);
            Assert.Equal(patient.PatientID, UserManagementFacade.GetPatientBriefByClinician(userId, PatientBriefFilterType.Active).Single().PatientID);
            Assert.True(UserManagementFacade.HasAssignedPatients(SecurityFacade.CurrentIdentity.Name));
            // Moves the patient from the admin to the other clinician. Both sides of the transfer
            // are audited.
            UserManagementFacade.TransferPatient(patient.PatientID, userId, other);
            Assert.Equal(patient.PatientID, UserManagementFacade.GetPatientBriefByClinician(other, PatientBriefFilterType.All).Single().PatientID);
            Assert.Equal(1, AuditCount(UserAction.TransferPatientAway, patient.PatientID));
            Assert.Equal(1, AuditCount(UserAction.TransferPatientToUser, patient.PatientID));

            // RETURNING gives the new group's id.
            int group = DatabaseFixture.Sql<int>("INSERT INTO PatientGroup (CompanyId, Name) VALUES (@companyId, 'North') RETURNING PatientGroupId", new { companyId });
            Assert.Equal("North", UserManagementFacade.GetPatientGroupsByCurrentUserCompany().Single().Name);
            // An id 1000 above the new group's id is expected to be refused.
            Assert.False(UserManagementFacade.UpdatePatientGroupAssignedToUser(new List<int> { group + 1000 }));
            Assert.True(UserManagementFacade.UpdatePatientGroupAssignedToUser(new List<int> { group }));
            // The group just assigned is the current user's only group.
            Assert.Equal(group, UserManagementFacade.GetPatientGroupsByCurrentUser().Single().PatientGroupId);
        }

        [Fact]
        public void UsersWithoutTheContextAreRefused()
        {
            // The support user signs in, but every patient-facade and history-facade call below
            // must throw SecurityException.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            ValidationResults results;
            IDictionary<PatientSearchType, int> counts;
            var calls = new List<Action>
            {
                () => PatientManagementFacade.SavePatient(new Patient(), null, out results),
                () => PatientManagementFacade.GetPatientDetails(1),
                () => PatientManagementFacade.FindPatients("x", PatientSearchType.AllPatients, FilterType.LastName, out counts),
                () => PatientManagementFacade.AddNote(new Note()),
                () => PatientManagementFacade.GetNotes(1),
                () => PatientManagementFacade.AddESSQuestionnaire(new ESSData(), out results),
                () => PatientManagementFacade.GetCliniciansList("%LastName%"),
                () => PatientHistoryFacade.AddContact(new ContactData()),
                () => PatientHistoryFacade.GetPatientContacts(1),
                () => PatientHistoryFacade.GetInteractionReportsByPatient(1)
            };

            Assert.All(calls, call => Assert.Throws<SecurityException>(call));
        }
    }
}
