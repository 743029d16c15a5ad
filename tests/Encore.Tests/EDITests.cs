/*
 * Exercises the EDI side of the entity facade (alias E) and the bulk export facade (alias X)
 * against the test database, each test in a freshly created company. Entities are created in
 * batches that report an error code per item instead of throwing. The tests then read the same
 * entities back through export mappings, data containers and versioned list items. Further tests
 * cover the patient-company-application settings hierarchy, the patient selection and delta since
 * an export time, the queuing of compressed patient jobs, and the refusal of every EDI call to a
 * plain clinician.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Compression;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Security;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.Exception;
using Xunit;
using E = Encore.BL.Facades.EncoreEntityFacade;
using X = Encore.BL.Facades.EDIBulkExportFacade;

namespace Encore.Tests
{
    [Collection("Database")]
    public class EDITests
    {
        /// <summary>
        /// Short alias for the list serialization version passed to every list call.
        /// </summary>
        private const EncoreListItemSerializationVersion V2 = EncoreListItemSerializationVersion.Version2;
        /// <summary>
        /// A one-element definition array, because the settings calls take a set of definitions;
        /// Hours[0] is then used to pick that one setting.
        /// </summary>
        private static readonly DataContainers.Entity.EntitySettingDefinition.SettingDefinition[] Hours = { EntitySettingDefinitions.MinHoursPerDay };

        /// <summary>
        /// An officeId of zero or less means the signed-in user's own office. The unique last name
        /// keeps patients from different tests apart in the shared database.
        /// </summary>
        private static PatientDT NewPatient(int officeId = 0)
        {
            return new PatientDT { FirstName = "Edi", LastName = DatabaseFixture.UniqueName("Import"), BirthDate = new DateTime(1955, 3, 9),
                OfficeId = officeId > 0 ? officeId : SecurityFacade.CurrentIdentity.OfficeId };
        }

        private static ImportedUserEntity Clinician(int officeId)
        {
            // Creates one clinician in the given office. Single throws unless the batch returns
            // exactly one result.
            return E.CreateClinicians(new List<Clinician> { new Clinician { UserName = DatabaseFixture.UniqueName("clin"), FirstName = "Cy", LastName = "Care", OfficeId = officeId } }).Single();
        }

        [Fact]
        public void CreatedEntitiesComeBackThroughTheBulkExport()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            // Both offices are named North, so the second is refused with an error code while the
            // first comes back with a null error.
            List<ImportedEntity> offices = E.CreateOffices(new List<Office> { new Office { Name = "North", ExternalId = "O-1" }, new Office { Name = "North" } });
            Assert.Equal(new[] { null, "errOfficeNameExists" }, offices.Select(o => o.Error));
            int officeId = offices[0].EncoreId;
            int sleepLab = E.CreateSleepLabs(new List<SleepLab> { new SleepLab { Name = "Dream Lab", ExternalId = "S-1" } }).Single().EncoreId;
            ImportedUserEntity clinician = Clinician(officeId);
            string admin = SecurityFacade.CurrentIdentity.Name;
            // Signing in with the generated password proves it was returned usable. That sign-in
            // replaces the current identity, so the admin signs back in before creating more
            // entities.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(clinician.UserName, clinician.Password));
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(admin, "Company#01"));
            // A user name of "ab" is refused with errUserNameInvalid instead of raising an
            // exception.
            Assert.Equal("errUserNameInvalid", E.CreateUsers(new List<User> { new User { UserName = "ab", OfficeId = officeId, Roles = { EncoreRoleType.Clinician } } }).Single().Error);
            int assistant = E.CreateClinicalAssistants(new List<ClinicalAssistant> { new ClinicalAssistant { UserName = DatabaseFixture.UniqueName("aide"), OfficeId = officeId } }).Single().EncoreId;
            ImportedEntity physician = E.CreatePhysicians(new List<Physician> { new Physician { FirstName = "Pia", LastName = "Doc", ExternalId = "P-1" } }).Single();
            int insurer = E.CreateInsuranceProviders(new List<InsuranceProvider> { new InsuranceProvider { Name = "Payer" } }).Single().EncoreId;
            List<ImportedEquipment> equipment = E.CreateEquipmentItems(new List<Equipment>
            {
                new Equipment { Description = "Gel mask", EquipmentType = EquipmentType.Mask },
                new Equipment { Description = "Auto 2", EquipmentType = EquipmentType.Device, Model = "REMstarAuto" },
                new Equipment { Description = "Odd", EquipmentType = EquipmentType.Device, Model = "NoSuchModel" }
            });
            // Errors line up with the input order: the mask and the known device are created, and
            // the unknown model is refused.
            Assert.Equal(new[] { null, null, "errDeviceModelUnknown" }, equipment.Select(e => e.Error));
            // The description differs only in letter case from the mask created above and is
            // refused. The lookup that follows also ignores case, since "auto 2" finds "Auto 2".
            Assert.Equal("errEquipmentInvalid", E.CreateEquipmentItems2(new List<Equipment> { new Equipment { Description = "gel MASK", EquipmentType = EquipmentType.Mask } }).Single().Error);
            Assert.Equal("REMstarAuto", EDIImportFacade.GetEDIEquipmentByDescription(companyId, EquipmentType.Device, "auto 2").Model);
            // The lookup is also filtered by equipment type, so the mask is not found under
            // Humidifier.
            Assert.Null(EDIImportFacade.GetEDIEquipmentByDescription(companyId, EquipmentType.Humidifier, "Gel mask"));

            PatientDT patient = NewPatient(officeId), refused = NewPatient(officeId);
            patient.ExternalId = "MRN-1";
            patient.ClinicianId = clinician.EncoreId;
            patient.ClinicalAssistantId = assistant;
            patient.SleepDoctorId = physician.EncoreId;
            patient.SleepLabId = sleepLab;
            patient.InsuranceProviderId = insurer;
            // The patient without a last name is the one expected to be refused.
            refused.LastName = null;
            E.CreatePatients(new List<PatientDT> { patient, refused }, 7);
            // Created patients get their Id written back into the passed object, so the refused
            // patient keeps 0.
            Assert.Equal(0, refused.Id);
            // Inserts a mask prescription directly, so that the accessory mapping below has a row
            // to return.
            DatabaseFixture.Sql<int>("INSERT INTO MaskPrescription (PatientId, MaskId, Created) VALUES (@Id, @mask, datetime('now'))", new { patient.Id, mask = equipment[0].EncoreId });

            List<int> ids = new List<int> { patient.Id };
            PatientDT exported = X.GetPatients(ids).Single();
            Assert.Equal(new object[] { patient.Guid, "MRN-1", patient.LastName, officeId, clinician.EncoreId, assistant, physician.EncoreId, sleepLab, insurer },
                new object[] { exported.Guid, exported.ExternalId, exported.LastName, exported.OfficeId, exported.ClinicianId, exported.ClinicalAssistantId, exported.SleepDoctorId, exported.SleepLabId, exported.InsuranceProviderId });
            // Without ids the export returns every patient of the company, and the refused patient
            // was never stored.
            Assert.Equal(patient.Id, X.GetPatients().Single().Id);
            Assert.Equal(new[] { officeId, sleepLab, insurer, clinician.EncoreId, assistant, physician.EncoreId, equipment[0].EncoreId },
                new[] { X.GetOfficeMappingList(ids).Single().FacilityId, X.GetSleepLabMappingList(ids).Single().FacilityId, X.GetInsuranceProviderMappingList(ids).Single().FacilityId,
                    X.GetClinicianMappingList(ids).Single().ClinicianId, X.GetClinicalAssistantMappingList(ids).Single().ClinicalAssistantId,
                    X.GetPhysicianMappingList(ids).Single(m => m.PhysicianType == "SleepDoctor").PhysicianId, X.GetAccessoryMappingList(ids).Single().EquipmentId });
            Assert.Equal("MRN-1", X.GetPatientMappingList(ids).Single().ExternalId);
            // The patient was given no users apart from the clinician and assistant, and this list
            // comes back empty.
            Assert.Empty(X.GetUserMappingList(ids));

            Assert.Equal(new[] { offices[0].EncoreGuid, clinician.EncoreGuid, physician.EncoreGuid, equipment[1].EncoreGuid },
                new[] { X.GetOfficeDataContainers(new[] { officeId }).Single().Guid, X.GetClinicianDataContainers(new[] { clinician.EncoreId }).Single().Guid,
                    X.GetPhysicianDataContainers(new[] { physician.EncoreId }).Single().Guid, X.GetAllEquipmentDataContainers().Single(e => e.Model == "REMstarAuto").Guid });
            Assert.Equal(new[] { "Cy", "Care", "P-1", "S-1", "Payer" }, new[] { X.GetAllClinicianDataContainers().Single().FirstName,
                X.GetUserDataContainers(new[] { clinician.EncoreId }).Single().LastName, X.GetAllPhysicianDataContainers().Single().ExternalId,
                X.GetSleepLabDataContainers(new[] { sleepLab }).Single().ExternalId, X.GetInsuranceProviderDataContainers(new[] { insurer }).Single().Name });
            // Two offices counts North together with the Head Office that a new company already
            // has (see the list test). Three users are the admin, the clinician and the assistant,
            // since "ab" was refused.
            Assert.Equal(new[] { 2, 1, 1, 3, 1, 1 }, new[] { X.GetAllOfficeDataContainers().Count, X.GetAllClinicalAssistantDataContainers().Count,
                X.GetClinicalAssistantDataContainers(new[] { assistant }).Count, X.GetAllUserDataContainers().Count, X.GetAllSleepLabDataContainers().Count,
                X.GetAllInsuranceProviderDataContainers().Count });
        }

        [Fact]
        public void EntityListsComeInTheVersionAskedWithGuids()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            ImportedEntity office = E.CreateOffices(new List<Office> { new Office { Name = "East" } }).Single();
            List<Guid> offices = new List<Guid> { office.EncoreGuid };
            ImportedUserEntity clinician = Clinician(office.EncoreId);
            PatientDT patient = NewPatient(office.EncoreId);
            // The second patient goes to the signed-in user's office, not to East, so the
            // office-filtered list below returns only the first.
            E.CreatePatients(new List<PatientDT> { patient, NewPatient() }, 1);

            PatientListItem listed = E.GetPatientList(offices, V2).Single();
            // List names are formatted as "LastName, FirstName" and carry the version they were
            // asked for.
            Assert.Equal(new object[] { patient.Guid, office.EncoreGuid, patient.LastName + ", Edi", V2 }, new object[] { listed.Guid, listed.OfficeGuid, listed.Name, listed.SerializationVersion });
            // Version 1 items carry no GUIDs, so each comes back as Guid.Empty.
            Assert.Equal(new[] { Guid.Empty, Guid.Empty }, E.GetPatientList(EncoreListItemSerializationVersion.Version1).Select(p => p.Guid));
            Assert.Equal(clinician.EncoreGuid, E.GetClinicianList(offices, V2).Single().Guid);
            // The office filter aside, the company has one clinician, no assistant, and two users:
            // the admin and the clinician.
            Assert.Equal(new[] { 1, 0, 2 }, new[] { E.GetClinicianList(V2).Count, E.GetClinicalAssistantList(V2).Count, E.GetUserList(V2).Count });
            Assert.Equal(new[] { "East", "Head Office" }, E.GetOfficeList(V2).Select(o => o.Name));

            // a physician of the list screens gets a lasting GUID when EDI first reads it; inactive ones are only in the second form
            var physician = new DataContainers.People.Physician { AssociatedPerson = new DataContainers.People.Person { FirstName = "Ida", LastName = "Lung" } };
            Assert.True(ListManagementFacade.AddPhysician(physician).IsValid);
            Guid guid = E.GetPhysicianList(V2).Single().Guid;
            physician.IsActive = false;
            Assert.True(ListManagementFacade.UpdatePhysician(physician).IsValid);
            // An inactive physician drops out of GetPhysicianList but keeps its GUID in
            // GetPhysicianList2.
            Assert.Empty(E.GetPhysicianList(V2));
            PhysicianListItem2 inactive = E.GetPhysicianList2(V2).Single();
            Assert.Equal(new object[] { guid, "Lung, Ida", false }, new object[] { inactive.Guid, inactive.Name, inactive.IsActive });
            Assert.NotEqual(Guid.Empty, guid);

            E.CreateSleepLabs(new List<SleepLab> { new SleepLab { Name = "Lab" } });
            E.CreateInsuranceProviders(new List<InsuranceProvider> { new InsuranceProvider { Name = "Plan" } });
            E.CreateEquipmentItems(new List<Equipment> { new Equipment { Description = "Hose", EquipmentType = EquipmentType.Accessory } });
            // Each pair reads the same item through the first and the second list form.
            Assert.Equal(new[] { "Lab", "Lab", "Plan", "Plan", "Hose", "Hose" }, new EntityListItem[] { E.GetSleepLabList(V2).Single(), E.GetSleepLabList2(V2).Single(),
                E.GetInsuranceProviderList(V2).Single(), E.GetInsuranceProviderList2(V2).Single(), E.GetEquipmentList(V2).Single(), E.GetEquipmentList2(V2).Single() }.Select(i => i.Name));
        }

        [Fact]
        public void EntitySettingsAreReadSavedAndReset()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            PatientDT patient = NewPatient();
            E.CreatePatients(new List<PatientDT> { patient }, 1);
            // Before anything is saved, the patient's value comes from the application level.
            Assert.Equal(EntityHierarchyLevel.Application, E.GetEntitySettingsInEffectForPatient(Hours, patient.Id).GetSettingByDefinition(Hours[0]).Level);

            EntitySettings settings = E.GetEntitySettings(Hours, EntityHierarchyLevel.Patient, patient.Id, false);
            settings.AddOrUpdateEntitySetting(6, patient.Id, Hours[0], EntityHierarchyLevel.Patient);
            settings.AddOrUpdateEntitySetting(5, companyId, Hours[0], EntityHierarchyLevel.Company);
            // This entry at application level does not change the stored application value: the
            // chain read next still ends with "4".
            settings.AddOrUpdateEntitySetting(9, 0, Hours[0], EntityHierarchyLevel.Application);
            Assert.True(E.SaveEntitySettings(settings).IsValid);
            // With the last argument true, the whole chain up from the company comes back, and
            // Last is the application entry.
            Assert.Equal("4", E.GetEntitySettings(Hours, EntityHierarchyLevel.Company, companyId, true).Last().Value);
            Assert.Equal(6, E.GetEntitySettingsInEffectForPatient(Hours, patient.Id).Single().GetValue<int>());
            Assert.Equal(5, E.GetEntitySettingsInEffectForCompany(Hours, companyId).Single().GetValue<int>());
            // The user-name overload resolves the same company as the id overload.
            Assert.Equal(5, E.GetEntitySettingsInEffectForCompany(Hours, SecurityFacade.CurrentIdentity.Name).Single().GetValue<int>());

            E.ResetEntitySettings(Hours, EntityHierarchyLevel.Patient, patient.Id);
            // After the patient value is reset, the company value is the one in effect.
            Assert.Equal(EntityHierarchyLevel.Company, E.GetEntitySettingsInEffectForPatient(Hours, patient.Id).Single().Level);
            // The application level cannot be reset, and this raises Encore's own
            // ArgumentException rather than the System one.
            Assert.Throws<Encore.Exception.ArgumentException>(() => E.ResetEntitySettings(Hours, EntityHierarchyLevel.Application, 0));
        }

        [Fact]
        public void BulkExportSelectsPatientsAndTheirChangesSinceAnExport()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            PatientDT first = NewPatient(), second = NewPatient();
            first.ExternalId = "MRN-9";
            E.CreatePatients(new List<PatientDT> { first, second }, 1);
            DateTime monthAgo = DateTime.UtcNow.AddDays(-30);
            // The sleeps keep creation, exportTime and later changes at distinct timestamps, so
            // the delta since exportTime starts empty.
            System.Threading.Thread.Sleep(20);
            DateTime exportTime = DateTime.UtcNow;
            System.Threading.Thread.Sleep(20);
            Assert.Equal(new[] { first.Id, second.Id }, X.GetPatientSelection(monthAgo).Select(p => p.PatientId));
            // Nothing about either patient changed after exportTime.
            Assert.Empty(X.GetPatientDelta(exportTime, monthAgo));
            Assert.Equal(1, X.GetExpressMappingPatientCount());

            // The second item has no patient GUID, and only one trial status ends up stored.
            E.CreateAutoIQTrialStatusData(new List<AutoIQTrialStatusDT> { new AutoIQTrialStatusDT { PatientGuid = second.Guid, InTrial = true }, new AutoIQTrialStatusDT() });
            // The new trial status makes the second patient a change since exportTime.
            Assert.Equal(second.Id, X.GetPatientDelta(exportTime, monthAgo).Single().PatientId);
            Assert.True(X.GetDeviceTrialStatusData().Single().InTrial);

            // an inactive patient stays selected while it has interactions after the filter
            PatientManagementFacade.DeactivatePatient(first.Id);
            // Once deactivated, the first patient leaves the selection.
            Assert.Equal(new[] { second.Id }, X.GetPatientSelection(monthAgo).Select(p => p.PatientId));
            foreach (string type in new[] { "TherapyData", "Prescription" })
            {
                DatabaseFixture.Sql<int>("INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime) VALUES (@guid, @Id, @type, datetime('now'))",
                    new { guid = Guid.NewGuid().ToString(), first.Id, type });
            }
            // The two interactions after monthAgo bring the inactive patient back into the
            // selection.
            Assert.Equal(2, X.GetPatientSelection(monthAgo).Count);
            // Of the two interactions, only one shows up as a download.
            Assert.Single(X.GetPatientTherapyData(first.Id).Downloads);
            Assert.Equal(first.Id, X.GetPatientTherapyData(first.Guid).Downloads.Single().PatientId);
            // Patient id 1 gives null here.
            Assert.Null(X.GetPatientTherapyData(1));

            E.CreateDeviceStatusData(new List<DeviceStatusDT> { new DeviceStatusDT { PatientGuid = first.Guid, SerialNumber = "SN-1", Status = "Online" } });
            Assert.Equal("Online", X.GetDeviceStatusData().Single().Status);
            // The device with an unknown model is dropped, as the Single below shows.
            E.CreatePrivateLabelDevices(new List<PrivateLabelDeviceDT> { new PrivateLabelDeviceDT { Name = "Acme", Model = "REMstarPro" }, new PrivateLabelDeviceDT { Name = "Odd", Model = "NoSuchModel" } });
            Assert.Equal("REMstarPro", X.GetAllPrivateLabelDeviceDataContainers().Single().Model);

            int jobSet = first.Id;
            // The byte overload takes a compressed payload and a job set id, and queues an
            // EDIPatientJob instead of creating patients directly.
            E.CreatePatients(Compression.Compression.Compress(new byte[] { 1, 2, 3 }, CompressionTypes.GZip), jobSet, CompressionTypes.GZip);
            // The queued job is stamped with the current user's company and has status 0.
            Assert.Equal(SecurityFacade.CurrentUserCompanyID, DatabaseFixture.Sql<int>("SELECT CompanyId FROM EDIPatientJob WHERE JobSetId = @jobSet AND Status = 0", new { jobSet }));
        }

        [Fact]
        public void EDIIsRefusedWithoutItsContexts()
        {
            // A plain clinician signs in successfully, so every refusal below comes from missing
            // EDI contexts.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.AddUser("Clinician#1", EncoreRoleType.Clinician), "Clinician#1"));
            EntitySettings settings = new EntitySettings();
            settings.AddOrUpdateEntitySetting(5, 1, Hours[0], EntityHierarchyLevel.Company);
            foreach (Action refused in new Action[]
            {
                () => E.CreateOffices(new List<Office>()),
                () => E.CreatePatients(new byte[0], 1, CompressionTypes.None),
                () => E.GetOfficeList(V2),
                () => E.GetEntitySettings(Hours, EntityHierarchyLevel.Company, 1, false),
                () => E.GetEntitySettingsInEffectForPatient(Hours, 1),
                () => E.GetEntitySettingsInEffectForCompany(Hours, 1),
                () => E.ResetEntitySettings(Hours, EntityHierarchyLevel.Company, 1),
                () => E.SaveEntitySettings(settings)
            })
            {
                Assert.Throws<SecurityException>(refused);
            }
        }
    }
}
