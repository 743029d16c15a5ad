/*
 * Guards list-maintenance and lookup operations with permission checks, forwards the work to
 * business-layer facades or data-access objects, and writes an audit entry after successful
 * writes. SaveList sends a batch to a per-list saver that walks the items in order: a zero DataID
 * means add through a facade that returns the new id, and any other value means update through
 * SetListItem. Every saver and single-record writer takes the company id from the thread's
 * EncoreIdentity, or 0 when the principal is some other identity type. The collaborators are
 * static fields built once on first use and shared by all callers. An exception partway through a
 * batch stops the loop, and the items before it stay written and audited.
 */
namespace Encore.BL.Facades
{
    using Encore.BL;
    using Encore.DAL.Interface;
    using Encore.DataContainers;
    using Encore.DataContainers.BusinessUnits;
    using Encore.DataContainers.Insurance;
    using Encore.DataContainers.People;
    using Encore.DataContainers.Security;
    using Encore.DI;
    using Encore.Exception;
    using Microsoft.Practices.EnterpriseLibrary.Validation;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Security.Principal;
    using System.Threading;

    public static class ListManagementFacade
    {
        #region Variables
        /// <summary>
        /// The static fields are initialized when the class is first touched. If any factory call,
        /// DI lookup or cast here throws, the type initializer fails and every later call into this
        /// class throws TypeInitializationException.
        /// </summary>
        private static AppConfigFacade _appConfigManager = AppConfigFacade.Factory();
        private static ListFacade _listManager = ListFacade.Factory();  // Get handle to BL layer
        private static Encore.BL.Device.DeviceFacade _deviceManager = Encore.BL.Device.DeviceFacade.Factory();
        /// <summary>
        /// The direct cast throws InvalidCastException if the object registered under this key does
        /// not implement IListDataAccess. This object performs every update in the savers and
        /// serves both list reads.
        /// </summary>
        private static IListDataAccess _ilda = (IListDataAccess)DIContext.GetObject("ListDataAccess");
        /// <summary>
        /// The single-record reads and writes go through this object, and so do the sleep lab
        /// writes and the external id queries.
        /// </summary>
        private static IAppConfigDataAccess _iacda = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");
        private static IDeviceDataAccess _idda = (IDeviceDataAccess)DIContext.GetObject("DeviceDataAccess");
        #endregion


        #region List Maintenance Methods


        /// <summary>
        /// The same edit permission covers every list type. A ListTypes value with no case here
        /// falls through the switch, so nothing is saved or audited and no error is raised. An
        /// empty list produces no writes and no audits. A null list passes authorization and then
        /// fails when the saver's foreach starts.
        /// </summary>
        public static void SaveList(IList<EncoreListItem> listItems, ListTypes listType)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.Edit"))
            {
                // The method's declaring type, ListManagementFacade, goes to the exception so it
                // can report which component refused access.
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Call the proper "Save" method depending on which list is being saved
            switch (listType)
            {
                case ListTypes.AccessoryList:
                    SaveAccessoryList(listItems);
                    break;
                case ListTypes.ContactReasonList:
                    SaveContactReasonList(listItems);
                    break;
                case ListTypes.ContactTypeList:
                    SaveContactTypeList(listItems);
                    break;
                case ListTypes.DeviceList:
                    SaveDeviceList(listItems);
                    break;
                case ListTypes.HumidifierList:
                    SaveHumidifierList(listItems);
                    break;
                case ListTypes.InsuranceProviderList:
                    SaveInsuranceProviderList(listItems);
                    break;
                case ListTypes.MaskList:
                    SaveMaskList(listItems);
                    break;
                case ListTypes.PhysicianList:
                    SavePhysicianList(listItems);
                    break;
                case ListTypes.SleepLabList:
                    SaveSleepLabList(listItems);
                    break;
            }
        }

        private static void SaveAccessoryList(IList<EncoreListItem> listItems)
        {
            // The 'as' cast yields null instead of throwing when the thread principal carries some
            // other identity type, and the company id then falls back to 0 for auditing.
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            // The value is overwritten on every add and read only right after it is set, so the -1
            // never reaches an audit entry.
            int accessoryID = -1;
            foreach (EncoreListItem item in listItems)
            {
                // A DataID of 0 marks a new row. For example, an item with DataID 0 goes to
                // AddAccessory, and an item with DataID 12 updates row 12.
                if (item.DataID == 0)
                {
                    // The catch only rethrows, which keeps the original stack trace. A failed add
                    // never reaches the audit call below, so only completed writes are logged.
                    try
                    {
                        accessoryID = _deviceManager.AddAccessory(item);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    // The audit records the id returned by AddAccessory, not item.DataID. For
                    // example, if AddAccessory returns 42, the entry reads "42".
                    Encore.Auditor.AuditBL.LogAudit(UserAction.AccessoryAdded, currentCompanyId,
                        0, 0, 0, accessoryID.ToString());
                }
                else
                {
                    try
                    {
                        // The update is keyed by the item's DataID together with the list type.
                        // The list type decides which table the data layer writes to.
                        _ilda.SetListItem(item, ListTypes.AccessoryList);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.AccessoryUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
                }
            }
        }

        private static void SaveContactReasonList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            int reasonID = -1;
            foreach (EncoreListItem item in listItems)
            {
                if (item.DataID == 0)
                {
                    try
                    {
                        // Contact reasons are added through the app-config facade, while
                        // accessories, humidifiers and masks are added through the device facade.
                        // Updates for all of them use the same SetListItem call.
                        reasonID = _appConfigManager.AddContactReason(item);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.ContactReasonAdded, currentCompanyId,
                        0, 0, 0, reasonID.ToString());
                }
                else
                {
                    try
                    {
                        _ilda.SetListItem(item, ListTypes.ContactReasonList);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.ContactReasonUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
                }
            }
        }

        private static void SaveContactTypeList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            int typeID = -1;
            foreach (EncoreListItem item in listItems)
            {
                if (item.DataID == 0)
                {
                    try
                    {
                        // The new contact type id replaces typeID before the audit call, so the
                        // audit text is the id the facade returned for this item.
                        typeID = _appConfigManager.AddContactType(item);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.ContactTypeAdded, currentCompanyId,
                        0, 0, 0, typeID.ToString());
                }
                else
                {
                    try
                    {
                        _ilda.SetListItem(item, ListTypes.ContactTypeList);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.ContactTypeUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
                }

            }
        }

        /// <summary>
        /// Devices can only be updated here. A new item partway through the batch throws, and the
        /// devices before it have already been updated and audited.
        /// </summary>
        private static void SaveDeviceList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            foreach (EncoreListItem item in listItems)
            {
                // The check is the inverse of the other savers: a nonzero DataID is the normal
                // path, and zero falls to the throwing branch.
                if (item.DataID != 0)
                {
                    try
                    {
                        _ilda.SetListItem(item, ListTypes.DeviceList);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.DeviceUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
                }
                else
                {
                    // Devices cannot be added through list maintenance.
                    throw new EncoreNetException("Cannot add a device");
                }
            }
        }

        private static void SaveHumidifierList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            int humidifierID = -1;
            foreach (EncoreListItem item in listItems)
            {
                if (item.DataID == 0)
                {
                    try
                    {
                        // This call returns the new humidifier's id, and the audit logs it as
                        // HumidifierAdded.
                        humidifierID = _deviceManager.AddHumidifier(item);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.HumidifierAdded, currentCompanyId,
                        0, 0, 0, humidifierID.ToString());
                }
                else
                {
                    try
                    {
                        _ilda.SetListItem(item, ListTypes.HumidifierList);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.HumidifierUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
                }
            }
        }

        /// <summary>
        /// This saver does not check DataID. Every item, including one with DataID 0, is sent to
        /// SetListItem and audited as an update, so new insurance providers have to go through
        /// AddInsuranceProvider.
        /// </summary>
        private static void SaveInsuranceProviderList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            foreach (EncoreListItem item in listItems)
            {
                try
                {
                    _ilda.SetListItem(item, ListTypes.InsuranceProviderList);
                }
                catch (Exception)
                {
                    throw;
                }

                // The audit text is item.DataID, so an item with DataID 0 is logged as "0".
                Encore.Auditor.AuditBL.LogAudit(UserAction.InsuranceProviderUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
            }
        }

        private static void SaveMaskList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            // As in the other add/update savers, the id is kept only long enough to audit the add.
            int maskID = -1;
            foreach (EncoreListItem item in listItems)
            {
                if (item.DataID == 0)
                {
                    try
                    {
                        maskID = _deviceManager.AddMask(item);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    // The audit runs only after AddMask returns, so a mask whose add threw is
                    // never logged.
                    Encore.Auditor.AuditBL.LogAudit(UserAction.MaskAdded, currentCompanyId,
                        0, 0, 0, maskID.ToString());
                }
                else
                {
                    try
                    {
                        _ilda.SetListItem(item, ListTypes.MaskList);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    Encore.Auditor.AuditBL.LogAudit(UserAction.MaskUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
                }
            }
        }

        /// <summary>
        /// Like the insurance saver, every item goes through SetListItem with no add branch. New
        /// physicians are added through AddPhysician.
        /// </summary>
        private static void SavePhysicianList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            foreach (EncoreListItem item in listItems)
            {
                try
                {
                    _ilda.SetListItem(item, ListTypes.PhysicianList);
                }
                catch (Exception)
                {
                    throw;
                }

                Encore.Auditor.AuditBL.LogAudit(UserAction.PhysicianUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
            }
        }

        /// <summary>
        /// Sleep labs use the same update-only pattern, and new ones are created through
        /// AddSleepLab.
        /// </summary>
        private static void SaveSleepLabList(IList<EncoreListItem> listItems)
        {
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            foreach (EncoreListItem item in listItems)
            {
                try
                {
                    _ilda.SetListItem(item, ListTypes.SleepLabList);
                }
                catch (Exception)
                {
                    throw;
                }

                // Sleep lab changes are audited as LocationUpdated, the same action that
                // UpdateSleepLab uses.
                Encore.Auditor.AuditBL.LogAudit(UserAction.LocationUpdated, currentCompanyId,
                        0, 0, 0, item.DataID.ToString());
            }
        }


        /// <summary>
        /// Reading a list requires the "ViewLists" permission rather than a MaintainLists
        /// permission, so users who can view lists but not edit them can still read every list
        /// type.
        /// </summary>
        public static IList<EncoreListItem> GetListItems(ListTypes listType)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("ViewLists"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _ilda.GetListItems(listType);
        }

        /// <summary>
        /// The active/inactive filter is applied by the data layer. Only the permission check
        /// happens here.
        /// </summary>
        public static IList<EncoreListItem> GetActiveListItems(ListTypes listType)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("ViewLists"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _ilda.GetActiveListItems(listType);
        }



        /// <summary>
        /// Each single-record operation has its own permission name, so being allowed to edit lists
        /// through SaveList does not grant these operations.
        /// </summary>
        public static InsurancePlan GetInsuranceProvider(int insuranceProviderId)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.GetInsuranceProvider"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _iacda.GetInsuranceProvider(insuranceProviderId);
        }

        public static ValidationResults AddInsuranceProvider(InsurancePlan insuranceProvider)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.AddInsuranceProvider"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Validation and insertion happen in one facade call. When validation fails, the
            // results are returned to the caller and nothing is audited.
            ValidationResults valResults = _appConfigManager.ValidateAndAddInsuranceProvider(insuranceProvider);

            // ProviderId is read from the same object that was passed in. A -1 there suppresses
            // the audit even when validation passed.
            if (valResults.IsValid && insuranceProvider.ProviderId != -1)
            {
                EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int currentCompanyId = ei != null ? ei.CompanyId : 0;

                Encore.Auditor.AuditBL.LogAudit(UserAction.InsuranceProviderAdded, currentCompanyId,
                        0, 0, 0, insuranceProvider.ProviderId.ToString());
            }

            return valResults;
        }

        public static ValidationResults UpdateInsuranceProvider(InsurancePlan insuranceProvider)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.UpdateInsuranceProvider"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            ValidationResults valResults = _appConfigManager.ValidateAndSetInsuranceProvider(insuranceProvider);

            // An update is audited whenever validation passes, with no id check.
            if (valResults.IsValid)
            {
                EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int currentCompanyId = ei != null ? ei.CompanyId : 0;

                Encore.Auditor.AuditBL.LogAudit(UserAction.InsuranceProviderUpdated, currentCompanyId,
                        0, 0, 0, insuranceProvider.ProviderId.ToString());
            }

            return valResults;
        }

        public static Physician GetPhysician(int physicianId)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.GetPhysician"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _iacda.GetPhysician(physicianId);
        }

        public static ValidationResults AddPhysician(Physician physician)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.AddPhysician"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Physicians are added through a validating facade call and return ValidationResults,
            // while sleep labs are added directly through the data layer and return an int.
            ValidationResults valResults = _appConfigManager.ValidateAndAddPhysician(physician);

            // The && short-circuits, so AssociatedPerson is only dereferenced when validation
            // passed. A null AssociatedPerson on a valid physician would then throw before any
            // audit is written.
            if (valResults.IsValid && physician.AssociatedPerson.Id != -1)
            {
                EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int currentCompanyId = ei != null ? ei.CompanyId : 0;

                Encore.Auditor.AuditBL.LogAudit(UserAction.PhysicianAdded, currentCompanyId,
                        0, 0, 0, physician.AssociatedPerson.Id.ToString());
            }

            return valResults;
        }

        public static ValidationResults UpdatePhysician(Physician physician)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.UpdatePhysician"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            ValidationResults valResults = _appConfigManager.ValidateAndUpdatePhysician(physician);

            if (valResults.IsValid)
            {
                EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int currentCompanyId = ei != null ? ei.CompanyId : 0;

                // The physician is audited by the id of its associated person, not by a separate
                // physician id.
                Encore.Auditor.AuditBL.LogAudit(UserAction.PhysicianUpdated, currentCompanyId,
                        0, 0, 0, physician.AssociatedPerson.Id.ToString());
            }

            return valResults;
        }

        public static Office GetSleepLab(int sleepLabId)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.GetSleepLab"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _iacda.GetSleepLab(sleepLabId);
        }

        /// <summary>
        /// This method uses the same permission as GetSleepLab but calls a separate data-layer
        /// method.
        /// </summary>
        public static Office GetSleepLabWithDeletedState(int sleepLabId)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.GetSleepLab"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            return _iacda.GetSleepLabWithDeletedState(sleepLabId);
        }

        /// <summary>
        /// The method returns the id from the data layer, and -1 means nothing was added.
        /// </summary>
        public static int AddSleepLab(Office sleepLab)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.AddSleepLab"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            int id = _iacda.AddSleepLab(sleepLab);

            if (id != -1)
            {
                EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                int currentCompanyId = ei != null ? ei.CompanyId : 0;

                // The audit text comes from sleepLab.Id on the object that was passed in, while
                // the caller receives the id returned by AddSleepLab.
                Encore.Auditor.AuditBL.LogAudit(UserAction.LocationAdded, currentCompanyId,
                        0, 0, 0, sleepLab.Id.ToString());

                return id;
            }

            // This is reached only when id is -1, so the caller sees the same value the data layer
            // returned.
            return -1;
        }

        public static bool UpdateSleepLab(Office sleepLab)
        {
            // authorize the user
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.UpdateSleepLab"))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Nothing from this call is checked. The method returns true and audits whenever
            // SetSleepLab completes without throwing.
            _iacda.SetSleepLab(sleepLab);

            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int currentCompanyId = ei != null ? ei.CompanyId : 0;

            Encore.Auditor.AuditBL.LogAudit(UserAction.LocationUpdated, currentCompanyId,
                    0, 0, 0, sleepLab.Id.ToString());
            return true;
        }

        /// <summary>
        /// No permission check is made here. The current user's name goes to the data layer, and it
        /// is an empty string when the principal is not an EncoreIdentity.
        /// </summary>
        public static bool ExternalIDExists(string externalID, int listTypeID)
        {
            string currentUserName = string.Empty;

            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            if (ei != null)
            {
                currentUserName = ei.Name;
            }

            return _iacda.ExternalIDExists(externalID, listTypeID, currentUserName);
        }

        /// <summary>
        /// This uses the same user name lookup as ExternalIDExists. The list type id and the record
        /// id together select the row whose external id is returned.
        /// </summary>
        public static string GetExternalId(int listTypeID, int recordId)
        {
            string currentUserName = string.Empty;

            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            if (ei != null)
            {
                currentUserName = ei.Name;
            }

            return _iacda.GetExternalId(listTypeID, recordId, currentUserName);
        }
        #endregion
    }
}
