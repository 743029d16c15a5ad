/*
 * Static facade for company-level settings: the company name, backup settings, grid views and
 * user-defined field definitions. The static constructor looks up the data-access objects from the
 * DI container by string key and loads grid settings once, before any member can run. Most public
 * methods first check a permission string through SecurityFacade. On denial they log the user name
 * and throw SecurityException; otherwise they delegate to a data-access object, AppConfigFacade or
 * a new GridManager, and record successful changes with AuditBL. Methods that read the current
 * user cast Thread.CurrentPrincipal.Identity to EncoreIdentity, so the calling thread must carry
 * that principal. The id lookups, the sample data and the field-definition methods skip the
 * permission check and pass straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Encore.Auditor;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Encore.Exception;
using Encore.Logger;
using HL7Encore.DataContainers;
using Encore.DataContainers.UserFields;
using Encore.DAL.Interface.Settings;
using HL7Encore.DAL.Interface;
using Encore.BL.Validation.Interface;
using Encore.SqlServer.Contract;
using Encore.DataContainers.Entity;


namespace Encore.BL.Facades
{
    /// <summary>
    /// Manage the Company in the application.
    /// </summary>
    public static class CompanyManagementFacade
    {
        #region Data Attributes

        /// <summary>
        /// Data Access Layer
        /// </summary>
        private static IAppConfigDataAccess _iacda;

        /// <summary>
        /// Settings Data Access
        /// </summary>
        private static ISettingsDataAccess _settingsDataAccess;

        /// <summary>
        /// Sample NLM Data DataAccess
        /// </summary>
        private static ISampleNLMDataDataAccess _sampleData;

        /// <summary>
        /// AppConfig Facade
        /// </summary>
        private static AppConfigFacade _appConfigManager;

        #endregion

        /// <summary>
        /// CompanyManageFacade Cctor
        /// </summary>
        static CompanyManagementFacade()
        {
            // Each data-access object is looked up by string key and cast. A missing registration
            // or a wrong type throws inside this static constructor, and every later use of the
            // class then fails with TypeInitializationException.
            _iacda = (IAppConfigDataAccess)DI.DIContext.GetObject("AppConfigDataAccess");
            _settingsDataAccess = (ISettingsDataAccess)DI.DIContext.GetObject("SettingsDataAccess");
            _sampleData = (ISampleNLMDataDataAccess)DI.DIContext.GetObject("SampleNLMDataDataAccess");

            // This facade does the validation and saving behind SetCompanyBackupSettings, and the
            // ValidationResults it returns decide whether an audit entry is written.
            _appConfigManager = AppConfigFacade.Factory();
            // Grid settings are loaded once here, at type initialization, so the grid view methods
            // below work against settings already in place.
            _settingsDataAccess.LoadGridSettings();

        }

        /// <summary>
        /// Returns the name of the company.
        /// </summary>
        /// <returns></returns>
        public static string GetCompanyName()
        {

            // Reading needs "SystemSettings.Preferences"; SetCompanyName needs the ".Edit"
            // variant. On denial the user name is logged at debug level before the throw, so the
            // failed attempt can be traced.
            if (!SecurityFacade.IsAuthorized("SystemSettings.Preferences"))
            {
                // The hard cast assumes the principal carries an EncoreIdentity; any other
                // identity type raises InvalidCastException before the SecurityException is
                // reached.
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetCompanyName. User " + userName + " attempting to get company name.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access.", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _iacda.GetCompanyName();
        }

        /// <summary>
        /// Gets Company Id by Name 
        /// </summary>
        /// <param name="companyName">Name of company to look for</param>
        /// <returns>Company Id or 0 if it doesn't exists</returns>
        public static int GetCompanyIdByName(string companyName)
        {
            // Returns 0 when no company has this name, and SetCompanyName treats 0 as "name is
            // free". No permission check is made here.
            return _iacda.GetCompanyIdByName(companyName);
        }

        /// <summary>
        /// Gets last Company Id 
        /// </summary>        
        public static int GetLastCompanyId()
        {
            // Plain pass-through with no permission check.
            return _iacda.GetLastCompanyId();
        }

        /// <summary>
        /// Sets the company name and general settings.
        /// </summary>
        /// <param name="companyName"></param>
        /// <param name="companyName2"></param>
        /// <param name="companySettings"></param>
        /// <returns></returns>
        public static ValidationResults SetCompanyNameAndSettings(String companyName, String companyName2, EntitySettings companySettings)
        {
            // Errors from the name check and from the settings validator are gathered here, so the
            // caller sees every problem from one call.
            ValidationResults results = new ValidationResults();
            // The validator and the transaction are resolved from the DI container on each call,
            // not kept in static fields.
            IEntitySettingsValidator entitySettingsValidator = (IEntitySettingsValidator)DI.DIContext.GetObject("EntitySettingsValidator");
            IDALTransaction transaction = (IDALTransaction)DI.DIContext.GetObject("DALTransaction");
            // The name and the settings are written inside one transaction, so an exception in
            // either step rolls both back.
            transaction.BeginTransaction();
            try
            {
                // SetCompanyName makes its own ".Edit" permission check. A SecurityException
                // thrown there reaches the catch below, which rolls back and rethrows it.
                results.AddAllResults(SetCompanyName(companyName, companyName2));
                // The settings are validated even when the name has already failed, so both sets
                // of errors come back together.
                results.AddAllResults(entitySettingsValidator.Validate(companySettings));
                // SaveEntitySettings runs only when both checks pass. If the name passes but the
                // settings fail, the name already written by SetCompanyName is still committed
                // below.
                if (results.IsValid)
                {
                    _iacda.SaveEntitySettings(companySettings);
                }
            }
            catch (System.Exception)
            {
                // Roll back first, then rethrow with a bare throw, which keeps the original
                // exception and its stack trace.
                transaction.RollbackTransaction();
                throw;
            }
            // The commit runs for valid and invalid results alike; invalid results only mean
            // SaveEntitySettings was skipped.
            transaction.CommitTransaction();

            return results;
        }

        /// <summary>
        /// Sets the name of the company.
        /// </summary>
        /// <param name="companyName"></param>
        /// <param name="companyName2"></param>
        /// <returns></returns>
        public static ValidationResults SetCompanyName(string companyName, string companyName2)
        {
            // Writing needs the ".Edit" permission, which is stricter than the read permission in
            // GetCompanyName.
            if (!SecurityFacade.IsAuthorized("SystemSettings.Preferences.Edit"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in SetCompanyName. User " + userName + " attempting to set company name.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            ValidationResults results = new ValidationResults();

            // Finds which company, if any, already uses the requested name.
            int cid = _iacda.GetCompanyIdByName(companyName);

            // Example: the name belongs to company 7. A user in company 7 gets cid 7, equal to
            // their own id, so the name is written again. A user in company 9 gets an error
            // instead, and nothing is written. A cid of 0 means no company has the name, so it is
            // written.
            if (cid != 0 && cid != SecurityFacade.CurrentUserCompanyID)
            {
                // The same key serves as both message and tag, with the rejected name as the
                // target.
                results.AddResult(new ValidationResult("errCompanyNameExists",
                    companyName, "errCompanyNameExists", null, null));
            }
            else
            {
                _iacda.SetCompanyName(companyName, companyName2);
            }
            // The audit is written only on the path where the name was actually saved.
            if (results.IsValid)
            {
                // audit user action;
                EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                // The "as" cast yields null for a non-EncoreIdentity principal, and the audit then
                // records company id 0 instead of throwing.
                AuditBL.LogAudit(UserAction.ChangeCompanyInfo, identity != null ? identity.CompanyId : 0, 0, 0, 0, String.Empty);
            }

            return results;
        }
        /// <summary>
        /// Gets the Company's backup settings.
        /// </summary>
        /// <returns></returns>
        public static BackupSettingsData GetCompanyBackupSettings(int companyId)
        {
            // Backup reads need "SystemSettings.Backup"; SetCompanyBackupSettings needs the
            // ".Edit" variant.
            if (!SecurityFacade.IsAuthorized("SystemSettings.Backup"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetCompanyBackupSettings. User " + userName + " attempting to get company backup settings.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The companyId argument is passed to data access as given.
            return _iacda.GetCompanyBackupSettings(companyId);
        }

        /// <summary>
        /// Sets the company backup settings.
        /// </summary>
        /// <param name="backupSettings"></param>
        /// <returns></returns>
        public static ValidationResults SetCompanyBackupSettings(BackupSettingsData backupSettings)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.Backup.Edit"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in SetCompanyBackupSettings. User " + userName + " attempting to store company backup settings.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Validation and persistence happen in AppConfigFacade; this method adds only the
            // permission check and the audit.
            ValidationResults results = _appConfigManager.SetCompanyBackupSettings(backupSettings);

            if (results.IsValid)
            {
                // The audit takes the company id from the backup settings, not from the caller's
                // identity.
                AuditBL.LogAudit(UserAction.ChangeCompanyInfo, backupSettings.CompanyId, 0, 0, 0, String.Empty);
            }

            return results;
        }

        /// <summary>
        /// Lists the grids that are supported for named list management.
        /// </summary>
        /// <returns></returns>
        public static IList<NLMSupportedGrids> GetNamedListManagementSupportedGrids()
        {
            // Listing the supported grids needs the ".Edit" permission, while the other view reads
            // below need only "SystemSettings.MaintainViews".
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews.Edit"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetNamedListManagementSupportedGrids. User " + userName + " attempting to get company grid views.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // These grids come from the settings data access whose grid settings the static
            // constructor loaded.
            return _settingsDataAccess.GetSupportedGrids();
        }

        /// <summary>
        /// Gets the list of grids available at the company level.
        /// </summary>
        /// <param name="gridName"></param>
        /// <returns></returns>
        public static IDictionary<int, string> GetAvailableCompanyGridViews(string gridName)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetAvailableGridViews. User " + userName + " attempting to get the views for grid " + gridName + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // GridViewType.All asks for views of every type; the result maps int keys to string
            // values.
            return _settingsDataAccess.GetGridViewList(gridName, GridViewType.All);
        }

        /// <summary>
        /// Gets the company's default grid view for the specified grid.
        /// </summary>
        /// <param name="nlmSupportedGrid"></param>
        /// <returns></returns>
        public static int GetCompanyGridViewDefault(NLMSupportedGrids nlmSupportedGrid)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetCompanyGridViewDefault. User " + userName + " attempting to get the defailt view for grid " + nlmSupportedGrid + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The returned int is compared against a view id in SaveGridView to detect the company
            // default.
            return _settingsDataAccess.GetCompanyGridViewDefault(nlmSupportedGrid);
        }

        /// <summary>
        /// Set the company's default grid view for the specified grid.
        /// </summary>
        /// <param name="nlmSupportedGrid"></param>        
        public static void SetCompanyGridViewDefault(NLMSupportedGrids nlmSupportedGrid, int viewID)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews.Edit"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in MakeGridCompanyDefault. User " + userName + " attempting to get the defailt view for grid " + nlmSupportedGrid + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // An audit entry follows every call that returns without an exception, with the view
            // id as its detail text.
            _settingsDataAccess.SetCompanyGridViewDefault(nlmSupportedGrid, viewID);
            bool changeGridDefaultSuccessful = true;
            if (changeGridDefaultSuccessful)
            {
                AuditBL.LogAudit(UserAction.ChangeGridDefault, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId, 0, 0, 0, viewID.ToString());
            }
        }

        /// <summary>
        /// Gets the GridView.
        /// </summary>
        /// <param name="gridViewID"></param>
        /// <returns></returns>
        public static GridView GetGridView(int gridViewID)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetGridView. User " + userName + " attempting to get the GridView " + gridViewID + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // A new GridManager is built on each call, so no grid state is kept in this class
            // between calls.
            GridManager gridManager = new GridManager();
            return gridManager.GetGridView(gridViewID);
        }

        /// <summary>
        /// Gets the Default GridView
        /// </summary>
        /// <param name="gridName"></param>
        /// <returns></returns>
        public static GridView GetDefaultGridView(string gridName)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetDefaultGridView. User " + userName + " attempting to get the default GridView for " + gridName + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            GridManager gridManager = new GridManager();
            // This is the overload taking a grid name rather than a view id.
            return gridManager.GetGridView(gridName);
        }
        
        /// <summary>
        /// Gets GridSettings by gridName
        /// </summary>
        /// <param name="gridName"></param>
        /// <returns></returns>
        public static GridSettings GetGridSettings(string gridName)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in GetGridSettings. User " + userName + " attempting to get the Grid Settings for " + gridName + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            GridManager gridManager = new GridManager();
            // A new GridManager is created here as well; settings are fetched by grid name.
            return gridManager.GetGridSettings(gridName);
        }

        /// <summary>
        /// Returns sample patient data for populating the patient grid in the UI.
        /// </summary>    
        public static IList<PatientSearchResults> GetSampleDatapatientSearch()
        {
            // Sample patient rows come straight from the sample data access, with no permission
            // check.
            return _sampleData.GetSampleDataPatientSearch();
        }

        /// <summary>
        /// Delete the specified GridView
        /// </summary>
        /// <param name="gridViewID"></param>
        /// <returns></returns>
        public static bool DeleteGridView(int gridViewID)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews.Edit"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in DeleteGridView. User " + userName + " attempting to delete the gridview " + gridViewID + ".", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Data access reports success as a bool. The audit is written only when it is true,
            // and the same value goes back to the caller.
            bool deleteGridViewSuccessful = _settingsDataAccess.DeleteGridView(gridViewID);
            if (deleteGridViewSuccessful)
            {
                AuditBL.LogAudit(UserAction.DeleteGridView, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId, 0, 0, 0, "GridViewID: " + gridViewID);
            }
            return deleteGridViewSuccessful;
        }

        /// <summary>
        /// Save a GridView  (CRUD N NEW)
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static int SaveGridView(GridView view)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainViews.Edit"))
            {
                string userName = ((EncoreIdentity)Thread.CurrentPrincipal.Identity).Name;
                Log.LogDebug("Unauthorized access denied in SaveGridView. User " + userName + " attempting to save a gridview.", MethodBase.GetCurrentMethod().DeclaringType);
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // An id of zero or less marks a view not yet stored, which picks the audit action
            // below.
            bool newView = view.GridViewID <= 0;

            // Only stored company-type views are checked against the company default. That call
            // makes its own "SystemSettings.MaintainViews" check, so a caller holding only ".Edit"
            // gets a SecurityException at this point.
            if (!newView && view.GridViewType == GridViewType.Company)
            {
                //check if gridview is the company's default gridview
                int companyDefaultGridView = GetCompanyGridViewDefault(
                    (NLMSupportedGrids) view.Settings.GridSettingsID);

                // When the saved view is the company's current default, its owner is set to -1
                // before it is passed to ModifyGridView.
                if (companyDefaultGridView == view.GridViewID)
                {
                    view.GridViewOwner = -1;
                }
            }

            // The returned id is positive when the save succeeds, and for a new view it is the id
            // just assigned.
            int newGridViewId = _settingsDataAccess.ModifyGridView(view);

            // Example: a view with id 0 is new. If ModifyGridView returns 15, AddNewGridView is
            // audited. If it returns 0 or less, nothing is audited and that value is returned as
            // it is.
            if (newGridViewId > 0 && !newView)
            {
                AuditBL.LogAudit(UserAction.UpdateGridView, 
                    ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId, 
                    0, 
                    0, 
                    0, 
                    view.GridViewName);
            }
            else if (newGridViewId > 0 && newView)
            {
                AuditBL.LogAudit(UserAction.AddNewGridView, 
                    ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId,
                    0, 
                    0, 
                    0, 
                    view.GridViewName);
            }

            return newGridViewId;
        }

        /// <summary>
        /// Gets a list a user defined fields available at the company level.
        /// </summary>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public static IList<UserFieldDefinitionEntity> GetUserDefinedFieldsEntities(int companyID)
        {
            IList<UserFieldDefinitionEntity> entities;
            // The list depends only on the current identity's office type and company type; the
            // hard cast requires an EncoreIdentity.
            EncoreIdentity identity = (EncoreIdentity) Thread.CurrentPrincipal.Identity;

            // Sleep center or DME offices, and unassigned offices whose company type is DME, ASP
            // or SPC, get the Patient entity alone.
            if (identity.OfficeType == OfficeTypes.SleepCenter
                || identity.OfficeType == OfficeTypes.DME
                || (identity.OfficeType == OfficeTypes.Unassigned 
                    && (identity.CompanyType == CompanyTypes.DME 
                        || identity.CompanyType == CompanyTypes.ASP 
                        || identity.CompanyType == CompanyTypes.SPC)))
            {
                entities = new List<UserFieldDefinitionEntity>();
                entities.Add(UserFieldDefinitionEntity.Patient);
            }
            else
            {
                // Every other identity gets all UserFieldDefinitionEntity members. Each name is
                // parsed back to its value, in the order Enum.GetNames returns, which is sorted by
                // underlying value.
                entities =
                    Enum.GetNames(typeof (UserFieldDefinitionEntity)).Select(
                        memberEnum =>
                        (UserFieldDefinitionEntity)
                        Enum.Parse(typeof (UserFieldDefinitionEntity), memberEnum)).ToList();
            }
            return entities;
        }

        /// <summary>
        /// Gets a list of UFD Definitions for the specified company and entity.
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static IDictionary<string, UserFieldDefinition> GetUserFieldDefinitions(int companyID, UserFieldDefinitionEntity entity)
        {
            // The field-definition methods from here on pass straight through to data access, with
            // no permission check or audit.
            return _iacda.GetUserFieldDefinitions(companyID, entity);
        }

        /// <summary>
        /// Gets a list of System Field Definitions for the specified company and entity.
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static IList<SystemFieldDefinition> GetSystemFieldDefinitions(int companyID, UserFieldDefinitionEntity entity)
        {
            // System field definitions are read for the given company and entity.
            return _iacda.GetSystemFieldDefinitions(companyID, entity);
        }

        /// <summary>
        /// Updates the default system field value.
        /// </summary>
        /// <param name="systemFieldDef"></param>
        public static void UpdateSystemFieldDefinition(SystemFieldDefinition systemFieldDef)
        {
            // The definition object is handed on whole; what gets updated is decided by data
            // access.
            _iacda.UpdateSystemFieldDefinition(systemFieldDef);
        }

        /// <summary>
        /// Deletes the specified user field definition
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="ufdName"></param>
        public static void DeleteUserFieldDefinition(int companyID, string ufdName)
        {
            // The definition is identified by company id plus name.
            _iacda.DeleteUserFieldDefinition(companyID, ufdName);
        }

        /// <summary>
        /// Adds the user field definition for the specified company.
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="ufd"></param>
        public static void AddUserFieldDefinition(int companyID, UserFieldDefinition ufd)
        {
            // The new definition is stored under the given company id.
            _iacda.AddUserFieldDefinition(companyID, ufd);
        }

        /// <summary>
        /// Updates the name of the user field.
        /// </summary>        
        /// <param name="ufdName"></param>
        /// <param name="ufd"></param>
        public static void UpdateUserFieldDefinition(string ufdName, UserFieldDefinition ufd)
        {
            // The existing name picks the definition, which ufd then replaces.
            _iacda.UpdateUserFieldDefinition(ufdName, ufd);
        }

        /// <summary>
        /// Sets the list of user defined field values.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="entity"></param>
        /// <param name="personID"></param>
        /// <param name="keyguidValuePairs"></param>
        public static void SetUserDefinedFieldValues(string userName, UserFieldDefinitionEntity entity, int personID, IDictionary<string, object> keyguidValuePairs)
        {
            // The user name, entity, person id and key/value pairs go to data access unchanged.
            _iacda.SetUserDefinedFieldValues(userName, entity, personID, keyguidValuePairs);
        }
    }
}
