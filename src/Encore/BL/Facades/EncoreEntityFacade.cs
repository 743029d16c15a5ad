/*
 * Guards every entity operation the application exposes behind a permission check before handing
 * the work to a lower layer. Bulk creation calls go to CreateEntities, list reads go to one shared
 * EntityFacade instance, and entity-setting reads, resets and saves go to one shared
 * AppConfigFacade instance. Every public method except one asks SecurityFacade first and throws
 * SecurityException on refusal, so no delegate runs for an unauthorized caller. That exception is
 * the settings overload taking a user name, which relies on the overload it calls. Creation and
 * list methods share one permission name, while settings methods pick a permission from the
 * hierarchy level being viewed or edited.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;

using Compression;

using Encore.BL.Entity;
using Encore.Exception;
using Encore.DataContainers.Entity;
using EntitySettingDefinition = Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.EDI.DataContainers.Types.DeviceData;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Prescription;

namespace Encore.BL.Facades
{
	/// <summary>
	/// Entity Facade class.  All BL AND DAL entity operations.
	/// </summary>
    public static class EncoreEntityFacade
    {
        /// <summary>
        /// Permission name checked by every creation and list method below; the settings methods
        /// use their own "EntitySettings..." permission strings instead.
        /// </summary>
        private const string encoreEntity = "EncoreEntity";

        /// <summary>
        /// Created once, when the static class is first initialized, and then shared by every list
        /// call on every thread; an exception thrown by Factory here would surface as a type
        /// initialization failure on first use of this class.
        /// </summary>
        private static EntityFacade _entityFacade = EntityFacade.Factory();
        /// <summary>
        /// Shared in the same way as the entity facade; every settings read, reset and save in this
        /// class goes through this single instance.
        /// </summary>
        private static AppConfigFacade _appConfigFacade = AppConfigFacade.Factory();

        #region Entity Creation Methods

        /// <summary>
        /// Create a group of offices.
        /// </summary>
        /// <param name="offices"></param>
        /// <returns></returns>
        public static List<ImportedEntity> CreateOffices(List<Office> offices)
        {
            // The check comes first so that nothing is created when the caller lacks the shared
            // entity permission; the same guard opens each creation method.
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                // GetCurrentMethod reports the running method, so DeclaringType is this facade
                // class, and the exception names it as the source of the refusal.
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Returns whatever list CreateEntities builds for the given offices; this method adds
            // no handling of its own for null or empty input.
            return CreateEntities.CreateOffices(offices);
        }

        /// <summary>
        /// Create a group of sleep labs.
        /// </summary>
        /// <param name="sleepLabs"></param>
        /// <returns></returns>
        public static List<ImportedEntity> CreateSleepLabs(List<SleepLab> sleepLabs)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Passes the sleep labs straight through once the caller is authorized and returns the
            // delegate's result list unchanged.
            return CreateEntities.CreateSleepLabs(sleepLabs);
        }

        /// <summary>
        /// Create a group of clinicians.
        /// </summary>
        /// <param name="clinicians"></param>
        /// <returns></returns>
        public static List<ImportedUserEntity> CreateClinicians(List<Clinician> clinicians)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Clinicians, clinical assistants and users come back as ImportedUserEntity lists
            // rather than ImportedEntity lists, as the return types of these methods show.
            return CreateEntities.CreateClinicians(clinicians);
        }

        /// <summary>
        /// Create a group of clinical assistants.
        /// </summary>
        /// <param name="clinicalAssistants"></param>
        /// <returns></returns>
        public static List<ImportedUserEntity> CreateClinicalAssistants(List<ClinicalAssistant> clinicalAssistants)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return CreateEntities.CreateClinicalAssistants(clinicalAssistants);
        }

        /// <summary>
        /// Create a group of users.
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        public static List<ImportedUserEntity> CreateUsers(List<User> users)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return CreateEntities.CreateUsers(users);
        }

        /// <summary>
        /// Create a group of physicians.
        /// </summary>
        /// <param name="physicians"></param>
        /// <returns></returns>
        public static List<ImportedEntity> CreatePhysicians(List<Physician> physicians)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Physicians and insurance providers follow the same pattern as offices: one
            // permission check, then a direct pass-through.
            return CreateEntities.CreatePhysicians(physicians);
        }
        
        /// <summary>
        /// Create a group of insurance providers.
        /// </summary>
        /// <param name="insuranceProviders"></param>
        /// <returns></returns>
        public static List<ImportedEntity> CreateInsuranceProviders(List<InsuranceProvider> insuranceProviders)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return CreateEntities.CreateInsuranceProviders(insuranceProviders);
        }

        /// <summary>
        /// Uses fully qualified types to return the import results for equipment items, which come
        /// back as ImportedEquipment rather than ImportedEntity.
        /// </summary>
        public static List<Encore.EDI.DataContainers.Import.ImportedEquipment> CreateEquipmentItems(List<Encore.EDI.DataContainers.Types.Prescription.Equipment> equipmentItems)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return CreateEntities.CreateEquipmentItems(equipmentItems);
        }

        /// <summary>
        /// Create a group of private label devices.
        /// </summary>
        /// <param name="privateLabelDevices"></param>
        public static void CreatePrivateLabelDevices(List<PrivateLabelDeviceDT> privateLabelDevices)
        {
            // Only the permission check runs before delegating; the method returns nothing, so the
            // caller gets no per-device result.
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            CreateEntities.CreatePrivateLabelDevices(privateLabelDevices);
        }

        /// <summary>
        /// Takes the same equipment input as CreateEquipmentItems but calls the separate
        /// CreateEquipmentItems2 delegate and returns ImportedEntity results.
        /// </summary>
        public static List<Encore.EDI.DataContainers.Import.ImportedEntity> CreateEquipmentItems2(List<Encore.EDI.DataContainers.Types.Prescription.Equipment> equipmentItems)
		{
			if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
			return CreateEntities.CreateEquipmentItems2(equipmentItems);
		}

		/// <summary>
		/// Trial status records are passed on unchanged after authorization; as with the other void
		/// creation methods, failures surface only as exceptions.
		/// </summary>
		public static void CreateAutoIQTrialStatusData(List<AutoIQTrialStatusDT> deviceTrialStatusData)
		{
			if (!SecurityFacade.IsAuthorized(encoreEntity))
			{
				throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
			}
			CreateEntities.CreateAutoIQTrialStatusData(deviceTrialStatusData);
		}
        /// <summary>
        /// Device status data follows the same guard-then-delegate pattern with no return value.
        /// </summary>
        public static void CreateDeviceStatusData(List<DeviceStatusDT> deviceStatusData)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            CreateEntities.CreateDeviceStatusData(deviceStatusData);
        }
        
        /// <summary>
        /// Direct creation path for patient objects that have already been deserialized; jobSetID
        /// is passed through untouched.
        /// </summary>
        public static void CreatePatients(List<PatientDT> patients, int jobSetID)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The company comes from SecurityFacade and the user name from the thread's current
            // principal, so that principal must be set for the calling thread before this runs.
            CreateEntities.CreatePatients(patients, SecurityFacade.CurrentUserCompanyID, Thread.CurrentPrincipal.Identity.Name, jobSetID);
        }

        /// <summary>
        /// Byte-array overload: the patients stay serialized and are not decoded here.
        /// </summary>
        public static void CreatePatients(byte[] patientsSerialized, int jobSetID, CompressionTypes compression)
        {
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Hands the raw bytes and their compression type to the bulk import facade as an EDI
            // patient creation job for jobSetID. Unlike the list overload, it passes no company ID
            // or user name.
            Encore.BulkImport.BulkImportFacade.Factory().InsertEDIPatientCreationJob(jobSetID, patientsSerialized, compression);
        }

        #endregion

        #region Get Entity Collections

        /// <summary>
        /// Get a patients collection.
        /// </summary>
        /// <param name="officeGuids"></param>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<PatientListItem> GetPatientList(List<Guid> officeGuids, EncoreListItemSerializationVersion serializationVersion)
        {
            // The empty list is built before the permission check; when the check fails the
            // exception discards it, so a caller never receives a partly filled list.
            List<PatientListItem> collection = new List<PatientListItem>();
            // The list methods use the same entity permission as the creation methods.
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // The entity facade fills the list passed in; here the office GUIDs are passed as
            // well, alongside the patient entity type.
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.Patient, officeGuids, collection, serializationVersion);
            // The returned list is the same instance handed to the entity facade, so its contents
            // are exactly what that call added.
            return collection;
        }

        /// <summary>
        /// Get a patients collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<PatientListItem> GetPatientList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<PatientListItem> collection = new List<PatientListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Without office GUIDs the overload with one fewer argument is used, so results depend
            // only on the current user's company and the entity type.
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.Patient, collection, serializationVersion);
            return collection;
        }
        
        /// <summary>
        /// Get an offices collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<OfficeListItem> GetOfficeList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<OfficeListItem> collection = new List<OfficeListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Each list method differs only in the EntityType value and the list item type it
            // supplies; the company always comes from the current user.
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.Office, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get a sleep labs collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<SleepLabListItem> GetSleepLabList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<SleepLabListItem> collection = new List<SleepLabListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.SleepLab, collection, serializationVersion);
            return collection;
        }
        /// <summary>
        /// The "2" list methods call GetEntityList2 and fill a matching "ListItem2" type, but
        /// otherwise follow the same flow as their counterparts.
        /// </summary>
        public static List<SleepLabListItem2> GetSleepLabList2(EncoreListItemSerializationVersion serializationVersion)
        {
            List<SleepLabListItem2> collection = new List<SleepLabListItem2>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Same company and entity type as GetSleepLabList, routed to GetEntityList2 with the
            // SleepLabListItem2 list.
            _entityFacade.GetEntityList2(SecurityFacade.CurrentUserCompanyID, EntityType.SleepLab, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get a clinicians collection.
        /// </summary>
        /// <param name="officeGuids"></param>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<ClinicianListItem> GetClinicianList(List<Guid> officeGuids, EncoreListItemSerializationVersion serializationVersion)
        {
            List<ClinicianListItem> collection = new List<ClinicianListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Office GUIDs are forwarded unchanged, so the same overload of GetEntityList is
            // reached as in the office-filtered patient list.
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.Clinician, officeGuids, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get a clinicians collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<ClinicianListItem> GetClinicianList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<ClinicianListItem> collection = new List<ClinicianListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Clinician list for the whole company, using the overload that takes no office
            // filter.
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.Clinician, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get a clinical assistant collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<ClinicalAssistantListItem> GetClinicalAssistantList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<ClinicalAssistantListItem> collection = new List<ClinicalAssistantListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.ClinicalAssistant, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get a users collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<UserListItem> GetUserList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<UserListItem> collection = new List<UserListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.User, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get a physicians collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<PhysicianListItem> GetPhysicianList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<PhysicianListItem> collection = new List<PhysicianListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.Physician, collection, serializationVersion);
            return collection;
        }
        public static List<PhysicianListItem2> GetPhysicianList2(EncoreListItemSerializationVersion serializationVersion)
        {
            List<PhysicianListItem2> collection = new List<PhysicianListItem2>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Physician items for the "2" list go through GetEntityList2 with the same company and
            // entity type as GetPhysicianList.
            _entityFacade.GetEntityList2(SecurityFacade.CurrentUserCompanyID, EntityType.Physician, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get an equipment collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<EquipmentListItem> GetEquipmentList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<EquipmentListItem> collection = new List<EquipmentListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.Equipment, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get an equipment collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<EquipmentListItem2> GetEquipmentList2(EncoreListItemSerializationVersion serializationVersion)
        {
            List<EquipmentListItem2> collection = new List<EquipmentListItem2>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Equipment in the "2" form uses GetEntityList2 with EntityType.Equipment.
            _entityFacade.GetEntityList2(SecurityFacade.CurrentUserCompanyID, EntityType.Equipment, collection, serializationVersion);
            return collection;
        }

        /// <summary>
        /// Get an insurance provider collection.
        /// </summary>
        /// <param name="serializationVersion"></param>
        /// <returns></returns>
        public static List<InsuranceProviderListItem> GetInsuranceProviderList(EncoreListItemSerializationVersion serializationVersion)
        {
            List<InsuranceProviderListItem> collection = new List<InsuranceProviderListItem>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Insurance providers are requested with EntityType.InsuranceCompany.
            _entityFacade.GetEntityList(SecurityFacade.CurrentUserCompanyID, EntityType.InsuranceCompany, collection, serializationVersion);
            return collection;
        }
        public static List<InsuranceProviderListItem2> GetInsuranceProviderList2(EncoreListItemSerializationVersion serializationVersion)
        {
            List<InsuranceProviderListItem2> collection = new List<InsuranceProviderListItem2>();
            if (!SecurityFacade.IsAuthorized(encoreEntity))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // The "2" insurance list uses the same entity type with GetEntityList2 and the
            // InsuranceProviderListItem2 list.
            _entityFacade.GetEntityList2(SecurityFacade.CurrentUserCompanyID, EntityType.InsuranceCompany, collection, serializationVersion);
            return collection;
        }

        #endregion
        #region Entity Settings Collections Methods

        /// <summary>
        /// Returns the effective values of the requested setting definitions for one patient, as
        /// worked out by the config facade.
        /// </summary>
        public static IEntitySettings GetEntitySettingsInEffectForPatient(
            IEnumerable<Encore.DataContainers.Entity.EntitySettingDefinition.SettingDefinition> settingDefinitionsToGet, 
            Int32 patientIDToGetSettingsFor)
        {
            // All read-only settings methods here require "EntitySettings.View" rather than the
            // entity permission used for creation and lists.
            if (!SecurityFacade.IsAuthorized("EntitySettings.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The definitions and patient ID are passed on unchanged; the interface-typed result
            // comes straight from the config facade.
            return _appConfigFacade.GetEntitySettingsInEffectForPatient(settingDefinitionsToGet,
                patientIDToGetSettingsFor);
        }

        /// <summary>
        /// Company-level counterpart of the patient lookup, behind the same view permission.
        /// </summary>
        public static EntitySettings GetEntitySettingsInEffectForCompany(
            IEnumerable<Encore.DataContainers.Entity.EntitySettingDefinition.SettingDefinition> settingDefinitionsToGet,
            int companyIDToGetSettingsFor)
        {
            if (!SecurityFacade.IsAuthorized("EntitySettings.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _appConfigFacade.GetEntitySettingsInEffectForCompany(settingDefinitionsToGet, companyIDToGetSettingsFor);
        }
        
        /// <summary>
        /// No permission check of its own; it relies on the integer overload it calls.
        /// </summary>
        public static EntitySettings GetEntitySettingsInEffectForCompany(
            IEnumerable<Encore.DataContainers.Entity.EntitySettingDefinition.SettingDefinition> settingDefinitionsToGet,
            string userName)
        {
            // The company ID is looked up from the user name before the view permission is
            // checked, so that lookup runs even for callers who will then be refused.
            return GetEntitySettingsInEffectForCompany(settingDefinitionsToGet, UserManagementFacade.GetCompanyIDByUsername(userName));
        }

        /// <summary>
        /// Reads settings up to a chosen hierarchy level for one entity; getAntecedentValues is
        /// passed through to the config facade unchanged.
        /// </summary>
        public static EntitySettings GetEntitySettings(
            IEnumerable<EntitySettingDefinition.SettingDefinition> settingDefinitionsToGet,
            EntityHierarchyLevel levelToGetSettingsUpTo, Int32 entityIDToGetSettingsFor,
            Boolean getAntecedentValues)
        {

            // Same view permission as the other settings reads.
            if (!SecurityFacade.IsAuthorized("EntitySettings.View"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _appConfigFacade.GetEntitySettings(settingDefinitionsToGet, levelToGetSettingsUpTo,
                entityIDToGetSettingsFor, getAntecedentValues);

        }

        /// <summary>
        /// Resets the given settings for the given entity.
        /// </summary>
        /// <param name="definitionsOfSettingsToReset"></param>
        /// <param name="levelOfEntityToResetSettingsFor"></param>
        /// <param name="entityIdToResetSettingsFor"></param>
        public static void ResetEntitySettings(
            IEnumerable<EntitySettingDefinition.SettingDefinition> definitionsOfSettingsToReset,
            EntityHierarchyLevel levelOfEntityToResetSettingsFor, Int32 entityIdToResetSettingsFor)
        {
            // Starts empty and is set by the switch to the edit permission for the requested
            // level.
            String permissionStringToUse = String.Empty;
            switch (levelOfEntityToResetSettingsFor)
            {
                // Application-level settings can never be reset. This case throws before any
                // permission check, so even a fully authorized caller receives the argument
                // exception.
                case EntityHierarchyLevel.Application:
                    throw new Encore.Exception.ArgumentException("Cannot reset Application level settings. These are the fallback settings for all others, and must be maintained.",
                        levelOfEntityToResetSettingsFor.ToString());
                // Each editable level maps to its own edit permission, so, for example, a caller
                // allowed to edit office settings may still be refused a company-level reset.
                case EntityHierarchyLevel.Company:
                    permissionStringToUse = "EntitySettings.CompanySettings.Edit";
                    break;
                case EntityHierarchyLevel.Office:
                    permissionStringToUse = "EntitySettings.OfficeSettings.Edit";
                    break;
                case EntityHierarchyLevel.User:
                    permissionStringToUse = "EntitySettings.UserSettings.Edit";
                    break;
                case EntityHierarchyLevel.Patient:
                    permissionStringToUse = "EntitySettings.PatientSettings.Edit";
                    break;
            }
            // The check happens only after the level is known, because the permission depends on
            // it.
            if (!SecurityFacade.IsAuthorized(permissionStringToUse))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Reached only for an authorized, non-Application level; the reset itself is carried
            // out by the config facade.
            _appConfigFacade.ResetEntitySettings(definitionsOfSettingsToReset,
                levelOfEntityToResetSettingsFor, entityIdToResetSettingsFor);
        }


        /// <summary>
        /// Checks an edit permission for every hierarchy level that has pending changes, then saves
        /// the whole collection in one call.
        /// </summary>
        public static ValidationResults SaveEntitySettings(EntitySettings entitySettingsToSave)
        {
            // Only new or modified settings count, and Distinct gives each level once, so a batch
            // touching ten office settings and two user settings needs just two checks. The query
            // is deferred and runs when the loop below enumerates it.
            var levelsBeingSaved = entitySettingsToSave.Where(entitySetting => entitySetting.IsNew || entitySetting.WasModified)
                .Select(entitySetting => entitySetting.Level).Distinct();

            // Any refused level throws before the save call, so a batch spanning several levels is
            // saved only if the caller may edit every one of them.
            foreach (var level in levelsBeingSaved)
            {
                var permissionStringToUse = String.Empty;
                // Uses the same level-to-permission mapping as ResetEntitySettings.
                switch (level)
                {
                    case EntityHierarchyLevel.Company:
                        permissionStringToUse = "EntitySettings.CompanySettings.Edit";
                        break;
                    case EntityHierarchyLevel.Office:
                        permissionStringToUse = "EntitySettings.OfficeSettings.Edit";
                        break;
                    case EntityHierarchyLevel.User:
                        permissionStringToUse = "EntitySettings.UserSettings.Edit";
                        break;
                    case EntityHierarchyLevel.Patient:
                        permissionStringToUse = "EntitySettings.PatientSettings.Edit";
                        break;
                    // Application-level entries are skipped rather than rejected, so they need no
                    // permission here and stay in the collection passed to the save below.
                    default:       //application is not savable
                        continue;
                }

                // Each distinct level is checked separately; the first refusal ends the method.
                if (!SecurityFacade.IsAuthorized(permissionStringToUse))
                {
                    throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
                }
            }

            // The full collection is passed on, including unchanged entries, and the validation
            // results from the config facade are returned to the caller.
            return _appConfigFacade.SaveEntitySettings(entitySettingsToSave);
        }

        #endregion
    }
}
