using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Encore.BL.Security;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using EntitySettingDefinition = Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.People;
using Encore.DataContainers.RDAS;
using Encore.DataContainers.SR;
using Encore.DAL.Interface;
using Encore.DAL.Interface.ProductSupport;
using Encore.DAL.Interface.SupplyReplacement;
using Encore.DI;
using Encore.Exception;
using Encore.Features;
using Encore.SqlServer.Contract;

namespace Encore.BL.Facades
{
    public static class ProductSupportFacade
    {
        public enum UserUpdateStatus
        {
            Updated = 0,
            Failed,
            NameTaken,
            NameOutOfRange,
            InvalidCharacters
        }

        private static AppConfigFacade _appConfigManager = AppConfigFacade.Factory();

        /// <summary>
        /// These fields are resolved once, when the class is first used. If any lookup or cast
        /// throws, it surfaces as a TypeInitializationException, and every later call on this class
        /// fails too.
        /// </summary>
        private static IAuditLogDataAccess _AuditLog = (IAuditLogDataAccess)Encore.DI.DIContext.GetObject("AuditLogDataAccess");

        private static ICompanyDataAccess _companyDataAccess = (ICompanyDataAccess)Encore.DI.DIContext.GetObject("ProductSupport.CompanyDataAccess");

        /// <summary>
        /// This key is also resolved for _userDataAccess under a different interface. The
        /// registered object must implement both IProductSupportUserDataAccess and IUserDataAccess,
        /// or the cast fails when the type initializes.
        /// </summary>
        private static IProductSupportUserDataAccess _psUserDataAccess = (IProductSupportUserDataAccess)Encore.DI.DIContext.GetObject("UserDataAccess");

        private static IModemDataAccess _modemDataAccess = (IModemDataAccess)Encore.DI.DIContext.GetObject("ProductSupport.ModemDataAccess");

        private static IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");

        private static ISecurityDataAccess _securityDataAccess = (ISecurityDataAccess)DIContext.GetObject("SecurityDataAccess");

        private static IUserDataAccess _userDataAccess = (IUserDataAccess)DIContext.GetObject("UserDataAccess");

        private static ISupplyReplacementDataAccess _supplyReplacementDataAccess = (ISupplyReplacementDataAccess)DIContext.GetObject("SupplyReplacementDataAccess");
        private static ICompanyDataAccess CompanyDataAccess { get { return _companyDataAccess; } }

        private static ISupplyReplacementDataAccess SupplyReplacementDataAccess
        {
            get { return _supplyReplacementDataAccess; }
        }

        private static IProductSupportUserDataAccess PsUserDataAccess
        {
            get { return _psUserDataAccess; }
        } // Retrieves the ps UserDataAccess

        private static IUserDataAccess UserDataAccess
        {
            get { return _userDataAccess; }
        }

        private static IOfficeDataAccess OfficeDataAccess
        {
            get { return _officeDataAccess; }
        }

        private static ISecurityDataAccess SecurityDataAccess
        {
            get { return _securityDataAccess; }
        }

        public static Company GetCompany(int id)
        {
            return CompanyDataAccess.GetCompany(id);
        }

        public static int GetCompanyIdByUsername(string username)
        {
            return _userDataAccess.GetCompanyIDByUsername(username);
        }

        /// <summary>
        /// Perform a Company search by filter entered against the company name.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IEnumerable<CompanySearchView> SearchCompaniesByCompanyName(string filter)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanySearch))
            {
                // The message names the principal on the current thread, which is the identity the
                // authorization check just evaluated.
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return CompanyDataAccess.SearchCompaniesByCompanyName(filter);
        }
        /// <summary>
        /// Performs a Company search by filter entered against the ship to company ID.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IEnumerable<CompanySearchView> SearchCompaniesByShipToCompanyID(string filter)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanySearch))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return CompanyDataAccess.SearchCompaniesByShipToCompanyID(filter);
        }

        /// <summary>
        /// Performs a Company search by filter entered against the sold to company ID.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IEnumerable<CompanySearchView> SearchCompaniesBySoldToCompanyID(string filter)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanySearch))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return CompanyDataAccess.SearchCompaniesBySoldToCompanyID(filter);
        }
        /// <summary>
        /// Performs a Company search by filter entered against the username that is a part of the company.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IEnumerable<CompanySearchView> SearchCompaniesByUserName(string filter)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanySearch))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return CompanyDataAccess.SearchCompaniesByUserName(filter);
        }

        /// <summary>
        /// Performs a Company search by filter entered against a zipcode.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IEnumerable<CompanySearchView> SearchCompaniesByOfficePostalCode(string filter)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanySearch))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return CompanyDataAccess.SearchCompaniesByOfficePostalCode(filter);
        }

        /// <summary>
        /// Update the the Company fields in the database.
        /// </summary>
        /// <param name="company">Instance of the Company class with updated fields.</param>
        public static void UpdateCompany(Company company, string requestedBy, EntitySetting biLevelRxTrialSupport = null, SRCompany srCompany = null, IEnumerable<SREquipment> masks = null, bool enableSleepMapper = false)
        {
            // Activation, deactivation and full updates all require CompanyUpdate. Viewing needs
            // only CompanyView.
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyUpdate))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            // The stored copy supplies the original type and feature set that the incoming values
            // are compared against. It is read before anything is written, so the comparisons see
            // the values from before this update.
            var origCompany = GetCompany(company.Id);

            // A rejected type change throws here, before any office, company or feature data is
            // written. The allowed moves are listed in ValidateCompanyTypeChange.
            if (!ValidateCompanyTypeChange(origCompany.Type, company.Type))
            {
                throw new InvalidOperationException("Company type change from " + origCompany.Type + " to " + company.Type + " is not allowed");
            }

            // perform any pre-requisite tasks based upon the updated company type
            PerformCompanyTypeChangePrerequisites(company, origCompany.Type, company.Type);

            IDALTransaction dalTransaction = SqlFactory.GetObject<IDALTransaction>();
            try
            {
                dalTransaction.BeginTransaction();

                CompanyDataAccess.UpdateCompany(company);

                //if the BiLevelTrialEnabled box is unchecked, remove all references from the CompanyBiLevelTrialEnabled table
                if (biLevelRxTrialSupport != null)
                {
                    // Trial candidates are removed only when the setting is false. The setting
                    // itself is saved whether it is true or false.
                    if (!biLevelRxTrialSupport.GetValue<bool>())
                    {
                        CompanyDataAccess.RemoveCompaniesBiLevelTrialCanidates(company.Id);
                    }

                    //Use Company FacadePS to enable/disbale company Trial, by report check box checked or not checked
                    var appConfigManager = AppConfigFacade.Factory();
                    // The collection holds just this one setting, so the save touches only the
                    // BiLevel trial setting.
                    var settings = new EntitySettings {biLevelRxTrialSupport};
                    appConfigManager.SaveEntitySettings(settings);
                }

                //Set the values on the database if it has value
                if (srCompany != null)
                {
                    //Set the values used on the SR module
                    SupplyReplacementDataAccess.EnableCompanyForSR(srCompany);

                    //Enable the generic company feature for SR
                    if (srCompany.SystemSREnabled)
                    {
                        FeatureManager.EnableCompanyFeature(company.Id, "Resupply");
                    }
                    else
                    {
                        FeatureManager.DisableCompanyFeature(company.Id, "Resupply"); 
                    }
                }

                //If the masks is not equals to null update all masks in the database for the company
                if (masks != null)
                {
                    SupplyReplacementDataAccess.UpdateEquipments(company.Id, masks.ToList());
                }

                // if the featureset has changed, set the company to the new featureset
                if (company.FeatureSetID != origCompany.FeatureSetID)
                {
                    FeatureManager.SetCompanyFeatureSet(company.Id, company.FeatureSetID);

                    // when the featureset is LPPR, setup default entity settings for LPPR requirements
                    if (FeatureManager.CompanyIsLPPR(company.Id))
                    {
                        // setup CMS Compliance Settings
                        EntitySettings settings = EncoreEntityFacade.GetEntitySettings(EntitySettingDefinitions.GetAllSettingDefinitions(), EntityHierarchyLevel.Company, company.Id, false);

                        // These defaults use AddOrUpdate, so any existing company-level values for
                        // these four settings are overwritten each time the company moves to this
                        // feature set. Both notification flags take the same false value.
                        int minHoursPerDay = 3;
                        int baseDaysCompliance = 1;
                        bool sendToCMSNotification = false;

                        settings.AddOrUpdateEntitySetting(minHoursPerDay, company.Id, EntitySettingDefinitions.MinHoursPerDay, EntityHierarchyLevel.Company);
                        settings.AddOrUpdateEntitySetting(baseDaysCompliance, company.Id, EntitySettingDefinitions.BaseDaysCompliance, EntityHierarchyLevel.Company);
                        settings.AddOrUpdateEntitySetting(sendToCMSNotification, company.Id, EntitySettingDefinitions.NotificationFlagCMSCompliance, EntityHierarchyLevel.Company);
                        settings.AddOrUpdateEntitySetting(sendToCMSNotification, company.Id, EntitySettingDefinitions.NotificationFlagOximetry, EntityHierarchyLevel.Company);

                        EncoreEntityFacade.SaveEntitySettings(settings);
                    }

                    // Runs only on a feature set change, and after the LPPR defaults, so a company
                    // moving to this set gets its feature removals in the same call.
                    if (company.FeatureSetID == 1)
                    {
                        // disable features that should not be in the Standard featureset
                        switch (company.ShippedToCountry)
                        {
                            case Country.USA:
                                break;

                            case Country.Canada:
                                FeatureManager.DisableCompanyFeature(company.Id, "CMSCompliance");
                                FeatureManager.DisableCompanyFeature(company.Id, "VIC90");
                                break;

                            default:
                                FeatureManager.DisableCompanyFeature(company.Id, "CMSCompliance");
                                FeatureManager.DisableCompanyFeature(company.Id, "ModemConfiguration");
                                FeatureManager.DisableCompanyFeature(company.Id, "VIC90");
                                break;
                        }
                    }
                }

                //if the sleep mapper value is true enable the company feature , otherwise disable it
                if (enableSleepMapper)
                {
                    FeatureManager.EnableCompanyFeature(company.Id, "SleepMapper");
                }
                else
                {
                    FeatureManager.DisableCompanyFeature(company.Id, "SleepMapper");
                }

                dalTransaction.CommitTransaction();
            }
            catch
            {
                dalTransaction.RollbackTransaction();
                throw;
            }
            finally
            {
                // Disposal runs on success and on failure alike, after the commit or the rollback.
                if (dalTransaction != null)
                {
                    dalTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Activate the Company.
        /// </summary>
        /// <param name="companyID">Pass the instance of the Company to be activated.</param>
        public static void ActivateCompany(int companyID, string requestedBy)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyUpdate))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            CompanyDataAccess.ActivateCompany(companyID);
        }

        /// <summary>
        /// DeActivate the Company.
        /// </summary>
        /// <param name="companyID">Pass the instance of the Company to be De-activated.</param>
        public static void DeactivateCompany(int companyID, string requestedBy)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyUpdate))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            CompanyDataAccess.DeactivateCompany(companyID);
        }

        //Gets the trial status for BiLevel-13 trail if any.
        public static EntitySetting GetCompanyBiLevelTrialStatus(int companyID)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyView))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + "not authorized to access this method", typeof(ProductSupportSecurityKeys));
            }
            var appConfigManager = AppConfigFacade.Factory();
            IEnumerable<EntitySettingDefinition.SettingDefinition> settingDefinitions = new List<EntitySettingDefinition.SettingDefinition>
            {
                EntitySettingDefinitions.BiLevelRxTrialSupported
            };

            //Get the setting value
            var settingsCompany = appConfigManager.GetEntitySettingsInEffectForCompany(settingDefinitions, companyID);
            // The casts force a reference comparison against the definition instance. Only a
            // setting stored at Company level matches, not one inherited from another level. The
            // result is null when the company has no setting of its own.
            return settingsCompany.FirstOrDefault(s => (object)s.Definition == (object)EntitySettingDefinitions.BiLevelRxTrialSupported && s.Level == EntityHierarchyLevel.Company);
        }

        /// <summary>
        /// Keeping the same type is always allowed. Production and SiteSpecific may only become
        /// Simulation. Trial may become Simulation or Production. Every other change, including any
        /// move away from Simulation, returns false.
        /// </summary>
        private static bool ValidateCompanyTypeChange(CompanyTypes current, CompanyTypes updated)
        {
            if (current == updated)
            {
                return true;
            }

            switch (current)
            {
                case CompanyTypes.Production:
                    switch (updated)
                    {
                        case CompanyTypes.Simulation:
                            return true;
                    }
                    break;

                case CompanyTypes.SiteSpecific:
                    switch (updated)
                    {
                        case CompanyTypes.Simulation:
                            return true;
                    }
                    break;

                case CompanyTypes.Trial:
                    switch (updated)
                    {
                        case CompanyTypes.Simulation:
                            return true;

                        case CompanyTypes.Production:
                            return true;
                    }
                    break;
            }

            return false;
        }

        public static IList<CountryData> GetInstanceCountries()
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyView))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + "not authorized to access this method", typeof(ProductSupportSecurityKeys));
            }

            return _companyDataAccess.GetInstanceCountries();
        }

        /// <summary>
        /// Acts only on a Trial company moving to Production or Simulation. In both cases every
        /// office, active or inactive, is set to Production, even when the company itself becomes
        /// Simulation. It runs before UpdateCompany begins its transaction, so offices already
        /// updated stay changed if a later step fails and rolls back.
        /// </summary>
        private static void PerformCompanyTypeChangePrerequisites(Company company, CompanyTypes currentType, CompanyTypes updatedType)
        {
            switch (currentType)
            {
                case CompanyTypes.Trial: // current type
                    switch (updatedType)
                    {
                        case CompanyTypes.Production: // changing to
                        case CompanyTypes.Simulation: // changing to
                        {
                            //change all offices to production
                            var officeFacade = OfficeFacade.Factory();
                            IEnumerable<Office> simOffices = officeFacade.GetOffices(company.Id, OfficeFacade.OfficeStateFilter.ActiveAndInactiveOffices);
                            // Offices are saved one at a time. If one save throws, the offices
                            // before it keep the new type and the rest keep the old one.
                            foreach (Office office in simOffices)
                            {
                                office.Type = OfficeTypes.Production;
                                officeFacade.UpdateOffice(office);
                            }
                        }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Retrieves one company SR information if the user has the privilege.
        /// </summary>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public static SRCompany GetCompanySupplyReplacementInfo(int companyID)
        {
            //Check if the user has the privilege
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyView))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return SupplyReplacementDataAccess.GetSupplyReplacementCompanySettings(companyID);
        }

        /// <summary>
        /// Get all the OutReach accounts list form database
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<SROutreachEngineAccount> GetOutreachAccounts()
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyView))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return SupplyReplacementDataAccess.GetSROutreachEngineAccounts();
        }

        /// <summary>
        /// Gets the list of avaialble SR eligible Masks for the comapny
        /// </summary>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public static IEnumerable<SREquipment> GetAvailableMasks(int companyID)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.CompanyView))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return SupplyReplacementDataAccess.GetEquipmentList(companyID, EquipmentType.Mask);
        }

        #region User Maintenance Methods

        /// <summary>
        /// Performs a search for Users based on the provided search options.
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="searchValue"></param>
        /// <returns>
        /// Returns a list of types based on the search options. 
        /// A SecurityException if a security error occured.
        /// </returns>
        public static IEnumerable<UserPersonProfile> SearchUsers(UserSearchOptions searchOptions, string searchValue)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            // Each search builds a new UserManagement instance, so no state carries over between
            // calls.
            return new UserManagement().SearchUsers(searchOptions, searchValue);
        }

        /// <summary>
        /// Returns all company admin Users that belong to the given company
        /// </summary>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public static IEnumerable<UserPersonProfile> GetCompanyAdminUsersByCompany(int companyID)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return PsUserDataAccess.GetCompanyAdminUsersForCompany(companyID);
        }

        /// <summary>
        /// Returns the office admin Users of the offices the given user belongs to
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static IEnumerable<UserPersonProfile> GetOfficeAdminUsersByUserName(string username)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return PsUserDataAccess.GetOfficeAdminUsersForUserName(username);
        }

        /// <summary>
        /// Company admins come first. Office admins follow, skipping any already in the list.
        /// Contains relies on UserPersonProfile's equality, so duplicates are dropped only as far
        /// as that equality recognizes them. Repeats within the company admin list itself are kept.
        /// The two helper calls repeat the authorization check.
        /// </summary>
        public static IEnumerable<UserPersonProfile> GetAdminsForUser(string username, int companyID)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            List<UserPersonProfile> admins = new List<UserPersonProfile>();
            List<UserPersonProfile> companyAdmins = GetCompanyAdminUsersByCompany(companyID).ToList();
            admins.AddRange(companyAdmins.ToArray());
            List<UserPersonProfile> officeAdmins = GetOfficeAdminUsersByUserName(username).ToList();
            foreach (UserPersonProfile admin in officeAdmins)
            {
                if (!admins.Contains(admin))
                {
                    admins.Add(admin);
                }
            }
            return admins;
        }

        /// <summary>
        /// Returns the list of offices that the user is credentialed for.
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static IEnumerable<Office> GetOfficesForUser(string username)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return OfficeDataAccess.GetAllOffices(username);
        }

        /// <summary>
        /// Get all the data for one particular office by passing its office ID
        /// </summary>
        /// <param name="officeID"></param>
        /// <returns></returns>
        public static Office GetOfficeByID(int officeID)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            return OfficeDataAccess.GetOfficeInfo(officeID);
        }

        /// <summary>
        /// Reset a user's password. Returns a string of the new password.
        /// </summary>
        /// <param name="username"></param>
        /// <returns>New password</returns>
        public static string ResetPassword(string username)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }

            // The account is unlocked only after the reset returns. If the reset throws, the lock
            // state is left as it was.
            string password = new UserManagement().ResetPassword(username);

            // Unlock the user
            SecurityDataAccess.LockUserAccount(username, 0);

            return password;
        }

        public static UserUpdateStatus UpdateUserProfile(UserPersonProfile OldProfile, UserPersonProfile NewProfile)
        {
            //This pattern consists of word characters, digits, underscores and dots
            string pattern = @"^[\w\d_.]*$";
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.UserManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }
            // Username rules apply only when the username changes. An unchanged username goes
            // straight to the update, even if it would fail these checks today.
            if (OldProfile.Username != NewProfile.Username) //if they are not the same then the new username should be unique
            {
                // A null name is matched as empty. The pattern accepts the empty string, so an
                // empty or null name passes here and is reported as NameOutOfRange just below, not
                // as InvalidCharacters. \w also matches non-ASCII letters, so those are accepted.
                if (!Regex.IsMatch(NewProfile.Username ?? string.Empty, pattern, RegexOptions.Compiled))
                {
                    return UserUpdateStatus.InvalidCharacters;
                }
                // This also catches the case where the regex check above passed on an empty
                // string.
                if (string.IsNullOrEmpty(NewProfile.Username))
                {
                    return UserUpdateStatus.NameOutOfRange;
                }
                // The length limits are inclusive, so 6 to 50 characters pass. For example, "abc"
                // returns NameOutOfRange without a database lookup. Uniqueness is checked last,
                // only for names that already passed the format and length checks.
                if (NewProfile.Username.Length < 6 || NewProfile.Username.Length > 50)
                {
                    return UserUpdateStatus.NameOutOfRange;
                }
                else if (UserDataAccess.UserExists(NewProfile.Username))
                {
                    return UserUpdateStatus.NameTaken;
                }
            }

            // UpdateUser is keyed by the old username, so the record is located before the rename
            // applies.
            var result = UserDataAccess.UpdateUser(OldProfile.Username, NewProfile, null /*ps update does not include password change*/);
            if (result)
            {
                return UserUpdateStatus.Updated;
            }
            else
                return UserUpdateStatus.Failed;
        }

        #endregion User Maintenance Methods

        #region Modem Methods

        /// <summary>
        /// Get Modems By Filter Value for Product Support
        /// </summary>
        /// <returns></returns>
        public static IList<Modem> GetModems(ModemSearchFilterType filterType, string filterValue)
        {
            if (!SecurityFacade.IsAuthorized(ProductSupportSecurityKeys.ModemManagement))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", typeof(ProductSupportFacade));
            }

            return _modemDataAccess.GetModems(filterType, filterValue);
        }

        #endregion Modem Methods
    }
}
