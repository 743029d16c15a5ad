/*
 * Stores entities sent by an EDI client into the signed-in user's company. Each kind is mapped
 * from its EDI container to the Encore container its business facade takes, and then added through
 * that facade's checks. Offices, sleep labs, users, physicians, insurance providers and equipment
 * each get an outcome from Imported, which carries the new id and GUID or the broken rule keys.
 * Private-label devices, trial and device status, and patients return nothing and log what is
 * refused. Every item is processed in order, and a refused one never stops those after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.Auditor;
using Encore.BL.DeviceDefinition.Parser;
using Encore.BL.Facades;
using Encore.BL.Security;
using Encore.BL.Wrappers;
using Encore.DAL.Interface;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DataContainers;
using Encore.DataContainers.Insurance;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.Logger;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using EncoreOffice = Encore.DataContainers.BusinessUnits.Office;
using EncorePatient = Encore.DataContainers.People.Patient;
using EncorePhysician = Encore.DataContainers.People.Physician;
using OfficeDetail = Encore.DataContainers.BusinessUnits.OfficeDetail;
using UserPersonProfile = Encore.DataContainers.People.UserPersonProfile;

namespace Encore.BL.Entity
{
    /// <summary>
    /// Stores the entities an EDI client sends in the signed-in user's company, each through the business rules of its kind.
    /// A refused entity does not stop the others.
    /// </summary>
    public static class CreateEntities
    {
        /// <summary>
        /// Resolved from the DI context again on every access rather than held, so each call
        /// reaches whatever the container currently maps to that name.
        /// </summary>
        private static IEDIImportDataAccess ImportDataAccess
        {
            get { return (IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess"); }
        }

        /// <summary>
        /// Read from the current user's security context on each access. Items are therefore stored
        /// in, and looked up against, the company of whoever is signed in.
        /// </summary>
        private static int CompanyId
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID; }
        }

        /// <summary>Adds DME offices through the office rules.</summary>
        public static List<ImportedEntity> CreateOffices(List<Office> offices)
        {
            // One OfficeManagement serves the whole batch. The ToList at the end forces the lazy
            // Select, so every office is added before the method returns.
            OfficeManagement officeManagement = new OfficeManagement();
            return offices.Select(office =>
            {
                OfficeDetail detail = new OfficeDetail
                {
                    CompanyId = CompanyId, Name = office.Name, ExternalId = office.ExternalId, OfficeType = OfficeTypes.DME, Address = office.Address,
                    City = office.City, State = office.State, PostalCode = office.PostalCode, Phone = office.Phone
                };
                int officeId;
                // officeId is only meaningful when results are valid; Imported ignores it
                // otherwise.
                ValidationResults results = officeManagement.AddOffice(detail, out officeId);
                // The office's own GUID from detail is passed on. When it is Guid.Empty, Imported
                // stores a new one for the Office entity type.
                return Imported(new ImportedEntity(), office, results, officeId, EntityType.Office, detail.OfficeGuid);
            }).ToList();
        }

        public static List<ImportedEntity> CreateSleepLabs(List<SleepLab> sleepLabs)
        {
            AppConfigFacade appConfig = AppConfigFacade.Factory();
            return sleepLabs.Select(sleepLab =>
            {
                EncoreOffice office = new EncoreOffice
                {
                    FacilityName = sleepLab.Name,
                    OfficeAddress = new AddressDC
                    {
                        Street1 = sleepLab.Street1, Street2 = sleepLab.Street2, City = sleepLab.City, State = sleepLab.State,
                        PostalCode = sleepLab.PostalCode, Country = sleepLab.Country
                    }
                };
                // The external ID goes in as a separate argument. office.Id is read only after the
                // call returns, and Imported keeps it only for a valid result.
                ValidationResults results = appConfig.ValidateAndAddSleepLab(office, sleepLab.ExternalId);
                return Imported(new ImportedEntity(), sleepLab, results, office.Id, EntityType.SleepLab, Guid.Empty);
            }).ToList();
        }

        public static List<ImportedUserEntity> CreateClinicians(List<Clinician> clinicians)
        {
            return AddUsers(clinicians, EncoreRoleType.Clinician);
        }

        public static List<ImportedUserEntity> CreateClinicalAssistants(List<ClinicalAssistant> clinicalAssistants)
        {
            return AddUsers(clinicalAssistants, EncoreRoleType.ClinicalAssistant);
        }

        /// <summary>Adds users in the roles they name.</summary>
        public static List<ImportedUserEntity> CreateUsers(List<User> users)
        {
            // A null role keeps the Roles list each user brings. Clinicians and clinical
            // assistants instead get exactly one fixed role.
            return AddUsers(users, null);
        }

        /// <summary>Adds users through the user rules, each with a new random password that keeps the enhanced rules.</summary>
        private static List<ImportedUserEntity> AddUsers(IEnumerable<User> users, EncoreRoleType? role)
        {
            UserManagement userManagement = new UserManagement();
            return users.Select(user =>
            {
                // A new password is made for every user before any check, so even refused users
                // consume one.
                string password = UserManagement.CreateEnhancedRandomPassword();
                UserPersonProfile profile = new UserPersonProfile
                {
                    Username = user.UserName, Password = password, Roles = role.HasValue ? new List<EncoreRoleType> { role.Value } : user.Roles
                };
                profile.WhoAmI.FirstName = user.FirstName;
                profile.WhoAmI.LastName = user.LastName;
                profile.WhoAmI.PersonsOffice.Id = user.OfficeId;
                // The same password goes both into the profile and as a separate argument.
                ValidationResults results = userManagement.CreateUserAndSettings(profile, password, true);
                // The plain password is handed back only for users that were stored; a refused
                // user's outcome carries null.
                ImportedUserEntity imported = new ImportedUserEntity { UserName = user.UserName, Password = results.IsValid ? password : null };
                // The id is taken from profile.WhoAmI after the call, as the person the add worked
                // on.
                return Imported(imported, user, results, profile.WhoAmI.Id, EntityType.User, Guid.Empty);
            }).ToList();
        }

        public static List<ImportedEntity> CreatePhysicians(List<Physician> physicians)
        {
            AppConfigFacade appConfig = AppConfigFacade.Factory();
            return physicians.Select(physician =>
            {
                EncorePhysician added = new EncorePhysician { Title = physician.Title, GroupPractice = physician.GroupPractice, ExternalId = physician.ExternalId };
                added.AssociatedPerson.FirstName = physician.FirstName;
                added.AssociatedPerson.LastName = physician.LastName;
                // The physician's id is read from AssociatedPerson after validation; it is used
                // only when the results are valid.
                ValidationResults results = appConfig.ValidateAndAddPhysician(added);
                return Imported(new ImportedEntity(), physician, results, added.AssociatedPerson.Id, EntityType.Physician, Guid.Empty);
            }).ToList();
        }

        public static List<ImportedEntity> CreateInsuranceProviders(List<InsuranceProvider> insuranceProviders)
        {
            AppConfigFacade appConfig = AppConfigFacade.Factory();
            return insuranceProviders.Select(provider =>
            {
                InsurancePlan plan = new InsurancePlan
                {
                    Name = provider.Name, Address = provider.Address, City = provider.City, State = provider.State, PostalCode = provider.PostalCode,
                    Phone = provider.Phone, ExternalId = provider.ExternalId
                };
                ValidationResults results = appConfig.ValidateAndAddInsuranceProvider(plan);
                // The outcome id is plan.ProviderId as it stands after
                // ValidateAndAddInsuranceProvider.
                return Imported(new ImportedEntity(), provider, results, plan.ProviderId, EntityType.InsuranceCompany, Guid.Empty);
            }).ToList();
        }

        /// <summary>
        /// Adds equipment items to the company's lists of their types. An item needs a known type and a description that no item of
        /// its type has (EDI finds equipment by it) and an external ID no item of its type has; a device a model of the device definitions.
        /// </summary>
        public static List<ImportedEquipment> CreateEquipmentItems(List<Equipment> equipmentItems)
        {
            AppConfigFacade appConfig = AppConfigFacade.Factory();
            IListDataAccess lists = (IListDataAccess)DIContext.GetObject("ListDataAccess");
            return equipmentItems.Select(item =>
            {
                // Each item collects its own results, so one item's errors never mark another.
                ValidationResults results = new ValidationResults();
                // An undefined type, a blank description, or a description already used in the
                // company for that type all share one key. For example, a Mask "Nasal M" when the
                // company already has a Mask "Nasal M" gets errEquipmentInvalid.
                if (!Enum.IsDefined(typeof(EquipmentType), item.EquipmentType) || string.IsNullOrWhiteSpace(item.Description)
                    || ImportDataAccess.GetEDIEquipmentByDescription(CompanyId, item.EquipmentType, item.Description) != null)
                {
                    results.AddResult(new ValidationResult("errEquipmentInvalid", item, "errEquipmentInvalid", null, null));
                }
                // GetUnitModes returns an empty dictionary for a model missing from the
                // definitions. It is also empty for a model whose modes name no circuit type, and
                // both cases count as unknown.
                if (item.EquipmentType == EquipmentType.Device && DeviceDefinitionUtilities.GetUnitModes(item.Model).Count == 0)
                {
                    results.AddResult(new ValidationResult("errDeviceModelUnknown", item.Model, "errDeviceModelUnknown", null, null));
                }
                // The external-ID check writes into the same results, so a clash also blocks the
                // add below.
                appConfig.AddExternalIdResult(results, (ListTypes)item.EquipmentType, 0, item.ExternalId);
                // The add runs only when every check passed; otherwise id stays 0 and Imported
                // ignores it. EquipmentType values are used directly as ListTypes, and only
                // devices keep their model.
                int id = results.IsValid ? lists.AddListItem(new EncoreListItem { Name = item.Description, ExternalID = item.ExternalId, IsActive = true,
                    Model = item.EquipmentType == EquipmentType.Device ? item.Model : null }, (ListTypes)item.EquipmentType) : 0;
                return Imported(new ImportedEquipment(), item, results, id, EntityType.Equipment, Guid.Empty);
            }).ToList();
        }

        /// <summary>Adds equipment items as CreateEquipmentItems does.</summary>
        public static List<ImportedEntity> CreateEquipmentItems2(List<Equipment> equipmentItems)
        {
            // The cast holds because ImportedEquipment is the ImportedEntity type Imported filled
            // in.
            return CreateEquipmentItems(equipmentItems).Cast<ImportedEntity>().ToList();
        }

        /// <summary>Stores the company's private-label devices; one without a name or with a model the device definitions lack is refused.</summary>
        public static void CreatePrivateLabelDevices(List<PrivateLabelDeviceDT> privateLabelDevices)
        {
            foreach (PrivateLabelDeviceDT device in privateLabelDevices)
            {
                // A refused device is only logged; the caller gets no per-device result.
                if (string.IsNullOrWhiteSpace(device.Name) || DeviceDefinitionUtilities.GetUnitModes(device.Model).Count == 0)
                {
                    Log.LogWarn("EDI private-label device '" + device.Name + "' of model '" + device.Model + "' refused.", null, typeof(CreateEntities));
                    continue;
                }
                ImportDataAccess.SetPrivateLabelDevice(CompanyId, device);
            }
        }

        /// <summary>Stores the AutoIQ trial status of the company's patients (by GUID).</summary>
        public static void CreateAutoIQTrialStatusData(List<AutoIQTrialStatusDT> deviceTrialStatusData)
        {
            // The Where calls SetAutoIQTrialStatus once per status as the loop enumerates. Every
            // status is attempted, and a false answer becomes a warning naming the patient GUID.
            foreach (AutoIQTrialStatusDT status in deviceTrialStatusData.Where(s => !ImportDataAccess.SetAutoIQTrialStatus(CompanyId, s)))
            {
                Log.LogWarn("EDI AutoIQ trial status refused: the company has no patient " + status.PatientGuid + ".", null, typeof(CreateEntities));
            }
        }

        /// <summary>Stores the device status of the company's patients (by GUID).</summary>
        public static void CreateDeviceStatusData(List<DeviceStatusDT> deviceStatusData)
        {
            // Same pattern as the trial status: storing happens inside the filter, and only
            // refusals reach the loop body.
            foreach (DeviceStatusDT status in deviceStatusData.Where(s => !ImportDataAccess.SetDeviceStatus(CompanyId, s)))
            {
                Log.LogWarn("EDI device status refused: the company has no patient " + status.PatientGuid + ".", null, typeof(CreateEntities));
            }
        }

        /// <summary>
        /// Adds the patients of an EDI job set through the patient rules with their clinical assistant and insurance provider;
        /// each stored one gets its Encore id and GUID, each refused one is logged.
        /// </summary>
        public static void CreatePatients(List<PatientDT> patients, int companyId, string userName, int jobSetID)
        {
            // companyId, userName and jobSetID appear only in the log and audit entries here. The
            // patient itself goes through PatientFacade.AddPatient.
            PatientFacade patientFacade = PatientFacade.Factory();
            foreach (PatientDT dt in patients)
            {
                EncorePatient patient = ToPatient(dt);
                ValidationResults results;
                // On refusal, the keys of every broken rule are joined into the warning and the
                // patient is skipped with no links or audit.
                if (!patientFacade.AddPatient(patient, null, out results))
                {
                    Log.LogWarn("EDI job set " + jobSetID + " of " + userName + ": patient '" + dt.ExternalId + "' refused (" + Keys(results) + ").", null, typeof(CreateEntities));
                    continue;
                }
                // The stored id and GUID are written back onto the EDI patient. SetPatientLinks
                // and the audit entry both need dt.Id, so this must come first.
                dt.Id = patient.PatientID;
                dt.Guid = patient.PatientGuid;
                SetPatientLinks(dt);
                AuditBL.LogAudit(UserAction.AdministrationPatientAdded, companyId, dt.OfficeId, 0, dt.Id, "EDI job set " + jobSetID);
            }
        }

        /// <summary>The Encore patient of an EDI patient.</summary>
        internal static EncorePatient ToPatient(PatientDT dt)
        {
            EncorePatient patient = new EncorePatient
            {
                FirstName = dt.FirstName, MiddleName = dt.MiddleName, LastName = dt.LastName, FacilityPatientID = dt.ExternalId, BirthDate = dt.BirthDate,
                Gender = dt.Gender, HomePhone = dt.HomePhone, Email = dt.Email, ClinicianId = dt.ClinicianId, SleepLabId = dt.SleepLabId, IsActive = dt.IsActive,
                PatientAddress = new AddressDC { Street1 = dt.Street1, Street2 = dt.Street2, City = dt.City, State = dt.State, PostalCode = dt.PostalCode, Country = dt.Country }
            };
            patient.Office.Id = dt.OfficeId;
            // Any physician id of 0 or below is passed as -1. For example, SleepDoctorId 0 becomes
            // -1, while 57 stays 57.
            patient.SleepDoctor.AssociatedPerson.Id = dt.SleepDoctorId > 0 ? dt.SleepDoctorId : -1;
            patient.PrimaryCarePhysician.AssociatedPerson.Id = dt.PrimaryCarePhysicianId > 0 ? dt.PrimaryCarePhysicianId : -1;
            patient.ReferringPhysician.AssociatedPerson.Id = dt.ReferringPhysicianId > 0 ? dt.ReferringPhysicianId : -1;
            return patient;
        }

        /// <summary>Makes the stored EDI patient's clinical assistant and insurance provider its links.</summary>
        internal static void SetPatientLinks(PatientDT dt)
        {
            // Only positive ids create a link; an id of 0 leaves the patient without that link.
            if (dt.ClinicalAssistantId > 0)
            {
                ImportDataAccess.SetPatientLink(dt.Id, EntityType.ClinicalAssistant, dt.ClinicalAssistantId);
            }
            if (dt.InsuranceProviderId > 0)
            {
                ImportDataAccess.SetPatientLink(dt.Id, EntityType.InsuranceCompany, dt.InsuranceProviderId);
            }
        }

        /// <summary>
        /// The outcome of an entity: its new id and GUID (a new one stored for the entity type when it has none of its own),
        /// also set on the entity, or the keys of the rules it broke.
        /// </summary>
        private static T Imported<T>(T imported, EDIEntity entity, ValidationResults results, int id, EntityType entityType, Guid guid) where T : ImportedEntity
        {
            // The external ID is copied even for a refused entity, so the caller can match every
            // outcome to what it sent.
            imported.ExternalId = entity.ExternalId;
            // A refused entity keeps its own Id and Guid untouched, and the outcome's EncoreId and
            // EncoreGuid stay at their defaults.
            if (!results.IsValid)
            {
                imported.Error = Keys(results);
                return imported;
            }
            imported.EncoreId = entity.Id = id;
            // For example, a physician with id 12 and Guid.Empty gets a GUID from
            // AddEntityGuid(EntityType.Physician, 12). The same GUID is set on both the entity and
            // the outcome.
            imported.EncoreGuid = entity.Guid = guid != Guid.Empty ? guid : ImportDataAccess.AddEntityGuid(entityType, id);
            return imported;
        }

        private static string Keys(ValidationResults results)
        {
            // The keys are joined with a comma and a space, for example "errEquipmentInvalid,
            // errDeviceModelUnknown".
            return string.Join(", ", results.Select(r => r.Key));
        }
    }
}
