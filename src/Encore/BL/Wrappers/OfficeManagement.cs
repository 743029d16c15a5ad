using System;
using System.Collections.Generic;
using Encore.BL.Facades;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Encore.DI;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Wrappers
{
    /// <summary>
    /// The business rules of offices: adding, changing and removing them, and looking them up.
    /// </summary>
    public class OfficeManagement
    {
        #region Fields

        /// <summary>
        /// Resolved when the instance is built, so each instance holds its own.
        /// </summary>
        private readonly IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");
        private readonly AppConfigFacade _appConfig = AppConfigFacade.Factory();
        private readonly IUserDataAccess _userDataAccess = (IUserDataAccess)DIContext.GetObject("UserDataAccess");

        #endregion

        #region Reading

        /// <summary>The offices of a company in the state asked for.</summary>
        public List<OfficeBrief> GetOfficeBriefs(int companyId, OfficeFacade.OfficeStateFilter stateFilter)
        {
            return _officeDataAccess.GetOfficeBriefs(companyId, null, IsActive(stateFilter));
        }

        /// <summary>The offices of the signed-in user's company in the state asked for.</summary>
        public List<OfficeBrief> GetOfficeBriefs(OfficeFacade.OfficeStateFilter stateFilter)
        {
            return GetOfficeBriefs(SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, stateFilter);
        }

        /// <summary>The state an office must have to pass the filter; null for either.</summary>
        internal static bool? IsActive(OfficeFacade.OfficeStateFilter stateFilter)
        {
            switch (stateFilter)
            {
                case OfficeFacade.OfficeStateFilter.Active:
                    return true;
                case OfficeFacade.OfficeStateFilter.Inactive:
                    return false;
                // Any other filter value sets no state condition.
                default:
                    return null;
            }
        }

        /// <summary>True when no office of the type in the company has the external ID.</summary>
        public bool IsOfficeExternalIDUnique(string externalID, OfficeTypes officeType, int companyId)
        {
            // 0 stands for no match. Unlike ValidateOffice, a blank ID is looked up too.
            return _officeDataAccess.GetOfficeIdByExternalId(externalID, officeType, companyId) == 0;
        }

        public int GetOfficeIdByPersonId(int personId)
        {
            return _officeDataAccess.GetOfficeIdByPersonId(personId);
        }

        public Office GetOfficeInfo(int officeId)
        {
            return _officeDataAccess.GetOfficeInfo(officeId);
        }

        /// <summary>The logo's bytes; null when the office has none.</summary>
        public object GetOfficeLogo(int officeId)
        {
            return _officeDataAccess.GetOfficeLogo(officeId);
        }

        public string GetCompanyNameById(int companyId)
        {
            return _officeDataAccess.GetCompanyNameById(companyId);
        }

        public int GetOfficeIdByName(int companyId, string officeName)
        {
            return _officeDataAccess.GetOfficeIdByName(companyId, officeName);
        }

        public Guid GetOfficeGuidByID(int officeId)
        {
            return _officeDataAccess.GetOfficeGuidByID(officeId);
        }

        public int GetOfficeIDByGuid(Guid officeGuid)
        {
            return _officeDataAccess.GetOfficeIDByGuid(officeGuid);
        }

        public OfficeTypes GetOfficeTypeByID(int officeId)
        {
            return _officeDataAccess.GetOfficeTypeByID(officeId);
        }

        /// <summary>One page (1 = first) of the other active offices of the type, with the count of all.</summary>
        public List<OfficeSearchResult> GetOfficeSearchResultsOfSameType(int officeId, int companyId, bool registered,
            OfficeTypes officeType, int page, int pageSize, GridView view, out int results)
        {
            return _officeDataAccess.GetOfficeSearchResultsOfSameType(officeId, companyId, registered, officeType, page,
                pageSize, view, out results);
        }

        /// <summary>The users of an office of the signed-in user's company in the state asked for.</summary>
        public IList<UserBrief> GetUserBriefsByOffice(int officeId, UserStatus userStatus)
        {
            // The company is always the signed-in user's, whatever company the office belongs to.
            return _userDataAccess.GetUserBriefs(SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, officeId, null, null, userStatus);
        }

        /// <summary>The profiles of an office's users in the state asked for.</summary>
        public IList<UserPersonProfile> GetUsersByOffice(int officeId, UserStatus userStatus)
        {
            return _userDataAccess.GetProfiles(SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, officeId, null, null, userStatus);
        }

        /// <summary>The profiles of an office's users that hold the role.</summary>
        public IList<UserPersonProfile> GetUsersByOffice(int officeId, EncoreRoleType roleTypeFilter)
        {
            // Users of every status are returned.
            return _userDataAccess.GetProfiles(SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, officeId, roleTypeFilter, null, UserStatus.All);
        }

        #endregion

        #region Changing

        /// <summary>Adds an office to its company when it keeps the rules.</summary>
        public ValidationResults AddOffice(OfficeDetail officeDetail, out int officeId)
        {
            // Null settings add no broken rules, so only the office rules apply.
            return AddDMEOffice(officeDetail, null, null, out officeId);
        }

        /// <summary>Adds an office with its settings and logo when all keep the rules.</summary>
        public ValidationResults AddDMEOffice(OfficeDetail officeDetail, EntitySettings officeSettings, byte[] officeLogo, out int officeId)
        {
            // Stays 0 when a rule is broken.
            officeId = 0;
            ValidationResults results = ValidateOffice(officeDetail);
            // Settings are checked before anything is stored, so an office is never added with
            // settings that fail.
            results.AddAllResults(((IEntitySettingsValidator)DIContext.GetObject("EntitySettingsValidator")).Validate(officeSettings));
            if (results.IsValid)
            {
                officeId = _officeDataAccess.AddOffice(officeDetail);
                // The caller's detail now matches the stored office.
                officeDetail.OfficeId = officeId;
                officeDetail.IsActive = true;
                // Runs only after AddOffice, because the office-level settings need the new ID.
                SaveOfficeSettingsAndLogo(officeId, officeSettings, officeLogo);
            }
            return results;
        }

        /// <summary>Stores the changes of an office when they keep the rules.</summary>
        public ValidationResults UpdateOffice(OfficeDetail officeDetail)
        {
            // The detail's own OfficeId keeps its current name and external ID from counting as
            // clashes.
            ValidationResults results = ValidateOffice(officeDetail);
            if (results.IsValid)
            {
                _officeDataAccess.UpdateOffice(officeDetail);
            }
            return results;
        }

        public void RemoveOffice(int officeId)
        {
            _officeDataAccess.RemoveOffice(officeId);
        }

        public void SetOfficeLogo(int officeId, byte[] logo)
        {
            _officeDataAccess.SetOfficeLogo(officeId, logo);
        }

        /// <summary>
        /// The rules of an office: it has a name, no other office of its company has that name,
        /// and no other office of its type in the company has its external ID.
        /// </summary>
        internal ValidationResults ValidateOffice(OfficeDetail officeDetail)
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(officeDetail.Name))
            {
                // Without a name, uniqueness is not looked up.
                results.AddResult(new ValidationResult("errOfficeNameRequired", officeDetail, "errOfficeNameRequired", null, null));
            }
            else
            {
                // The lookup uses the trimmed name, so " Main " clashes with "Main".
                int sameName = _officeDataAccess.GetOfficeIdByName(officeDetail.CompanyId, officeDetail.Name.Trim());
                // A match with the office's own ID is not a clash. For a new office any match is a
                // clash, unless its OfficeId equals the match.
                if (sameName != 0 && sameName != officeDetail.OfficeId)
                {
                    results.AddResult(new ValidationResult("errOfficeNameExists", officeDetail.Name, "errOfficeNameExists", null, null));
                }
            }
            // Blank external IDs are not checked, so many offices may have none.
            if (!string.IsNullOrWhiteSpace(officeDetail.ExternalId))
            {
                // The external ID is looked up untrimmed, unlike the name.
                int sameExternalId = _officeDataAccess.GetOfficeIdByExternalId(officeDetail.ExternalId, officeDetail.OfficeType, officeDetail.CompanyId);
                if (sameExternalId != 0 && sameExternalId != officeDetail.OfficeId)
                {
                    results.AddResult(new ValidationResult("errOfficeExternalIDExists", officeDetail.ExternalId, "errOfficeExternalIDExists", null, null));
                }
            }
            return results;
        }

        /// <summary>Stores the office-level settings for the office, and the logo when one is given.</summary>
        internal void SaveOfficeSettingsAndLogo(int officeId, EntitySettings officeSettings, byte[] officeLogo)
        {
            if (officeSettings != null)
            {
                foreach (EntitySetting setting in officeSettings)
                {
                    // Settings of other levels keep their EntityId.
                    if (setting.Level == EntityHierarchyLevel.Office)
                    {
                        setting.EntityId = officeId;
                    }
                }
                // All the settings are saved, not only the office-level ones.
                _appConfig.SaveEntitySettings(officeSettings);
            }
            // A null logo leaves the current logo as it is; an empty array is stored.
            if (officeLogo != null)
            {
                _officeDataAccess.SetOfficeLogo(officeId, officeLogo);
            }
        }

        #endregion
    }
}
