/*
 * Exposes office lookups and office maintenance to callers, checking a permission context on the
 * current principal first and then handing the work to one of two shared office business objects
 * or to an app-config data access object. Reads need SystemSettings.FacilityInfo, changes need
 * SystemSettings.FacilityInfo.Edit and the same-type search needs
 * SystemSettings.FacilityInfo.MoveUsers; a failed check throws SecurityException before any work
 * is done, and two lookups skip the check. Where the tenant matters, the company ID comes from the
 * thread's current principal, or 0 when its identity is not an EncoreIdentity. Adds and updates
 * write an audit entry only when validation passed; removal and logo changes write one once the
 * call returns.
 */
using System.Collections.Generic;
using System.Reflection;
using Encore.Auditor;
using Encore.BL.Wrappers;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.Exception;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using System;
using Encore.DI;
using static Encore.BL.Facades.OfficeFacade;

namespace Encore.BL.Facades
{
    /// <summary>
    /// A Facade for the BL Office.
    /// </summary>
    public static class OfficeManagementFacade
    {
        #region fields

        /// <summary>
        /// Resolved by name from the DI container once, when the class is first used; the cast
        /// throws if the registered object does not implement IAppConfigDataAccess.
        /// GetCompanyGuidByID is its only user here.
        /// </summary>
        static IAppConfigDataAccess _iacda = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");

        private static AppConfigFacade _appConfigManager = AppConfigFacade.Factory();
     
        /// <summary>
        /// Static, so every caller and thread shares this one OfficeManagement instance; most
        /// methods below delegate to it.
        /// </summary>
        private static OfficeManagement _om = new OfficeManagement();
        /// <summary>
        /// Shared OfficeManager instance, used for the type-filtered briefs, GetOfficeDetail and
        /// UpdateDMEOffice.
        /// </summary>
        private static OfficeManager _officeManager = new OfficeManager();

        #endregion fields

        #region Business Methods

        /// <summary>
        /// Scopes the list to the caller's company by passing the company ID taken from the current
        /// principal along with the state filter.
        /// </summary>
        public static List<OfficeBrief> GetOfficeBriefs(OfficeStateFilter stateFilter)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            int companyId;
            // Pattern match: an identity that is not an EncoreIdentity leaves companyId at 0,
            // which is then passed on like any other company ID.
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;

            return _om.GetOfficeBriefs(companyId, stateFilter);
        }

        /// <summary>
        /// Passes the external ID, the office type and the caller's company ID to OfficeManagement
        /// and returns its answer unchanged.
        /// </summary>
        public static bool IsOfficeExternalIDUnique(string externalID, OfficeTypes officeType)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            int companyId;
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;

            return _om.IsOfficeExternalIDUnique(externalID, officeType, companyId);
        }

        /// <summary>
        /// Unlike the state-only overload, this one goes to OfficeManager and adds the office type
        /// filter.
        /// </summary>
        public static List<OfficeBrief> GetOfficeBriefs(OfficeTypes typeFilter, OfficeStateFilter stateFilter)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            int companyId;
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;

            return _officeManager.GetOfficeBriefs(companyId, typeFilter, stateFilter);
        }

        /// <summary>
        /// No company scoping here: the office ID is passed on exactly as given.
        /// </summary>
        public static OfficeDetail GetOfficeDetail(int officeId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            return _officeManager.GetOfficeDetail(officeId);
        }

        /// <summary>
        /// This method gets the office ID of the person with the given user ID.
        /// </summary>
        public static int GetOfficeIdByUserId(int userId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // The user ID is passed on as a person ID.
            return _om.GetOfficeIdByPersonId(userId);
        }

        /// <summary>
        /// Returns the same value as GetOfficeIdByUserId for the same userId; only the permission
        /// check differs.
        /// </summary>
        public static int GetOfficeIdByUserIdForAuditLogging(int userId)
        {
            // no need to check for security here as it should have already been checked
            // somewhere in the specific part of the app and throw an unauthorized exception
            // if access is denied

            return _om.GetOfficeIdByPersonId(userId);
        }

        /// <summary>
        /// The Obsolete attribute makes the compiler warn every caller; the method still returns
        /// the older Office container.
        /// </summary>
        [Obsolete("Use another metod in the facade that would return one of the new data containers insetad.")]
        public static Office GetOfficeInfo(int officeId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            return _om.GetOfficeInfo(officeId);
        }

        /// <summary>
        /// This function takes in a dme oFfice container, 
        /// the settings passed included as part of the dme office container
        /// </summary>
        public static ValidationResults AddDMEOffice(OfficeDetail officeDetail,
            Encore.DataContainers.Entity.EntitySettings officeSettings, byte[] officeLogo,
            out int officeId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.Edit"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            int companyId;
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;

            // Overwrites whatever company ID the caller set, so a new DME office is stored under
            // the caller's company, or 0 without an EncoreIdentity.
            officeDetail.CompanyId = companyId;
            officeId = 0;

            // OfficeManagement fills officeId; the audit entry below records that value as the
            // office it concerns.
            var validation = _om.AddDMEOffice(officeDetail, officeSettings, officeLogo, out officeId);

            // If info is valid - log the entry
            if (validation.IsValid)
                AuditBL.LogAudit(UserAction.OfficeCreated, companyId, officeId, 0, 0, string.Empty);

            // Problems with the input come back in the ValidationResults rather than as an
            // exception, and in that case no audit entry is written.
            return validation;
        }

        /// <summary>
        /// This function takes in a office container, 
        /// </summary>
        public static ValidationResults AddOffice(OfficeDetail officeDetail, out int officeId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.Edit"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            int companyId;
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;

            // Same company stamping as AddDMEOffice: the caller's company ID replaces any value
            // already on the detail.
            officeDetail.CompanyId = companyId;
            officeId = 0;

            var validation = _om.AddOffice(officeDetail, out officeId);

            // If info is valid - log the entry
            if (validation.IsValid)
                AuditBL.LogAudit(UserAction.OfficeCreated, companyId, officeId, 0, 0, string.Empty);

            return validation;
        }

        /// <summary>
        /// Added support to permit image on updates
        /// </summary>
        public static ValidationResults UpdateDMEOffice(OfficeDetail officeDetail,
            EntitySettings officeSettings, byte[] officeLogo)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.Edit"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // DME updates go through OfficeManager while UpdateOffice uses OfficeManagement;
            // neither stamps a company ID, so officeDetail.CompanyId is passed as given.
            var validation = _officeManager.UpdateDMEOffice(officeDetail, officeSettings, officeLogo);

            if (validation.IsValid)
            {
                // The company ID is read only when an audit entry is about to be written;
                // officeDetail.OfficeId identifies the office in that entry.
                int companyId;
                if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                    companyId = eIdentity.CompanyId;
                else
                    companyId = 0;

                AuditBL.LogAudit(UserAction.ChangedOfficeInformation, companyId, officeDetail.OfficeId,
                                 0, 0, string.Empty);
            }

            return validation;
        }

        public static ValidationResults UpdateOffice(OfficeDetail officeDetail)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.Edit"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // Plain office updates go to OfficeManagement; the audit action is the same
            // ChangedOfficeInformation used for DME updates.
            var validation = _om.UpdateOffice(officeDetail);

            if (validation.IsValid)
            {
                int companyId;
                if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                    companyId = eIdentity.CompanyId;
                else
                    companyId = 0;

                AuditBL.LogAudit(UserAction.ChangedOfficeInformation, companyId, officeDetail.OfficeId,
                                 0, 0, string.Empty);
            }

            return validation;
        }

        public static void RemoveOffice(int officeId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.Edit"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // There is no validation result to test, so the audit entry follows any return from
            // RemoveOffice; if it throws, nothing is logged.
            _om.RemoveOffice(officeId);

            int companyId;
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;

            AuditBL.LogAudit(UserAction.OfficeDeleted, companyId, officeId, 0, 0, string.Empty);
        }

        /// <summary>
        /// Returns object, so callers have to cast the logo to whatever type OfficeManagement hands
        /// back.
        /// </summary>
        public static object GetOfficeLogo(int officeId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            return _om.GetOfficeLogo(officeId);
        }

        public static void SetOfficeLogo(int officeId, byte[] logo)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.Edit"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // A logo change is audited as ChangedOfficeInformation, the same action as a details
            // update, once SetOfficeLogo returns.
            _om.SetOfficeLogo(officeId, logo);

            int companyId;
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;
            AuditBL.LogAudit(UserAction.ChangedOfficeInformation, companyId, officeId, 0, 0, string.Empty);
        }

        /// <summary>
        /// Uses the companyId argument directly rather than the caller's company ID.
        /// </summary>
        public static string GetCompanyNameById(int companyId)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            return _om.GetCompanyNameById(companyId);
        }

        /// <summary>
        /// This method gets the office ID by the office name within the current user's company.
        /// </summary>
        public static int GetOfficeIdByName(string officeName)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            int companyId;
            if (System.Threading.Thread.CurrentPrincipal.Identity is EncoreIdentity eIdentity)
                companyId = eIdentity.CompanyId;
            else
                companyId = 0;

            // The name lookup is scoped by the caller's company ID; without an EncoreIdentity it
            // searches company 0.
            return _om.GetOfficeIdByName(companyId, officeName);
        }

        /// <summary>
        /// This method gets the office guid by the office ID.
        /// </summary>       
        public static Guid GetOfficeGuidByID(int officeID)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            return _om.GetOfficeGuidByID(officeID);
        }

        /// <summary>
        /// This method gets the company guid by the company ID.
        /// </summary>       
        public static Guid GetCompanyGuidByID(int companyID)
        {
            // No permission check before this read, which goes through the app-config data access
            // object rather than the office business objects.
            return _iacda.GetCompanyGuidById(companyID);
        }

        /// <summary>
        /// This method gets the office ID by the office Guid.
        /// </summary>
        public static int GetOfficeIDByGuid(Guid officeGuid)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            return _om.GetOfficeIDByGuid(officeGuid);
        }

        /// <summary>        
        /// Returns list of Registered DME offices based on the search criteria.
        /// </summary>
        public static List<OfficeSearchResult> GetOfficeSearchResultsOfSameType(int officeID, int companyId, bool registered,
                                                                                 OfficeTypes officeType, int page,
                                                                                 int pageSize, GridView view, out int results)
        {
            // Needs the MoveUsers context; companyId comes from the argument rather than the
            // principal, and results returns the count that goes with the page and pageSize
            // paging.
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo.MoveUsers"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            return _om.GetOfficeSearchResultsOfSameType(officeID, companyId, registered, officeType, page, pageSize, view,
                                                        out results);
        }

        /// <summary>
        /// Get a list of brief office details filtered by the office state.
        /// </summary>
        /// <returns>A list of OfficeBrief.</returns>
        public static List<OfficeBrief> GetOfficeBriefsByOfficeSate(OfficeStateFilter stateFilter)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // Unlike GetOfficeBriefs(stateFilter), no company ID is passed, so any scoping is left
            // to OfficeManagement.
            return _om.GetOfficeBriefs(stateFilter);
        }

        /// <summary>
        /// Get the Office type ID for office with a particular ID
        /// </summary>
        public static OfficeTypes GetOfficeTypeByID(int officeID)
        {
            if (!SecurityFacade.IsAuthorized("SystemSettings.FacilityInfo"))
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);

            // Returns the OfficeTypes value reported by OfficeManagement for that office ID.
            return _om.GetOfficeTypeByID(officeID);
        }

        #endregion Business Methods
    }
}
