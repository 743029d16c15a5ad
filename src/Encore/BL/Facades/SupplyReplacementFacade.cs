/*
 * Exposes the resupply business operations as static methods that each check a named permission
 * through SecurityFacade, throw SecurityException when it is missing, and then hand the call to
 * one data-access object resolved from DIContext. Write operations add a second check: they
 * collect the distinct patient, office or insurance-provider keys from the input and compare that
 * count against how many of those keys the data layer says the caller may reach. Company-scoped
 * reads take the company id from the thread's EncoreIdentity, using 0 when the principal carries
 * another identity type. Saving a mask prescription first resolves the patient, time zone and
 * sleep doctor through PatientFacade and OfficeFacade, then validates and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Encore.Exception;
using Encore.BL.Interface;
using Encore.DataContainers.SR;
using Encore.DataContainers.Security;
using Encore.Security;
using Encore.DI;
using System.Threading;
using System.Reflection;
using Encore.BL.Interface.Prescription;
using Encore.DataContainers;
using System.Security.Principal;
using Encore.BL.Security;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.People;
using Encore.Utilities;
using Encore.DAL.Interface.SupplyReplacement;

namespace Encore.BL.Facades
{
    public static class SupplyReplacementFacade
    {
        /// <summary>
        /// Resolved once when the class is first used and shared by every method below; all reads,
        /// writes and access counts go through this one object.
        /// </summary>
        private static ISupplyReplacementDataAccess SRDataAccess = (ISupplyReplacementDataAccess)DIContext.GetObject("SupplyReplacementDataAccess");

        #region Entity Authorization
        /// <summary>
        /// Returns true only when the data layer counts exactly as many reachable patients as ids
        /// were passed. Callers pass distinct ids so that a repeat cannot skew the comparison: for
        /// records on patients [5, 5, 9] the caller sends [5, 9], and a returned count of 1 fails
        /// the check. An empty list passes only when the returned count is 0.
        /// </summary>
        private static bool IsUserAuthorizedForPatients(List<int> patientIDs)
        {
            if (SRDataAccess.GetUserPatientAccessCount(patientIDs) != patientIDs.Count)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Same count comparison as the integer overload, keyed by patient GUID; used when the
        /// incoming records carry GUIDs instead of integer ids.
        /// </summary>
        private static bool IsUserAuthorizedForPatients(List<Guid> patientGUIDs)
        {
            if (SRDataAccess.GetUserPatientAccessCount(patientGUIDs) != patientGUIDs.Count)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Passes when every distinct provider GUID is counted by the data layer as belonging to
        /// the caller's company; any shortfall, such as 2 found out of 3 sent, yields false.
        /// </summary>
        private static bool IsUserAuthorizedForInsuranceProviders(List<Guid> insuranceProviderGUIDs)
        {
            if (SRDataAccess.GetInsuranceProvidersInCompanyCount(insuranceProviderGUIDs) != insuranceProviderGUIDs.Count)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Office counterpart of the provider check: the in-company count must equal the number of
        /// distinct office GUIDs sent.
        /// </summary>
        private static bool IsUserAuthorizedForOffices(List<Guid> officeGUIDs)
        {
            if (SRDataAccess.GetOfficesInCompanyCount(officeGUIDs) != officeGUIDs.Count)
                return false;
            else
                return true;
        }
        #endregion Entity Authorization

        #region Company

        public static SRCompany GetCompanySettings()
        {
            // Requires Resupply.Settings, while the office and provider reads in this region
            // require Resupply.Configuration.
            if (!SecurityFacade.IsAuthorized("Resupply.Settings"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // The as-cast yields null when the identity is not an EncoreIdentity, and the settings
            // are then requested for company 0.
            var encoreIdentity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int companyId = 0;
            if (encoreIdentity != null)
            {
                companyId = encoreIdentity.CompanyId;
            }

            return SRDataAccess.GetSupplyReplacementCompanySettings(companyId);
        }

        /// <summary>
        /// No company argument is passed; the data layer returns the office list from its own
        /// query.
        /// </summary>
        public static List<SROffice> GetOffices()
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Configuration"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetSupplyReplacementOffices();
        }

        public static List<SRInsuranceProvider> GetInsuranceProviders()
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Configuration"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetSupplyReplacementInsuranceProviders();
        }
        #endregion Company

        #region Patient Eligibility/Renewal
        /// <summary>
        /// Requires Resupply.ContactManagement; the filter, search type, real-time flag and row
        /// limit reach the data layer unchanged.
        /// </summary>
        public static List<SRPatientNeedInfo> GetPatientsAwaitingInfoEntry(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numRowsToGet)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.ContactManagement"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetPatientsAwaitingInfoEntry(patientFilter, srPatientSearchType, isRealTime, numRowsToGet);
        }

        /// <summary>
        /// Same gate as the info-entry list; numMonths is forwarded without range checks.
        /// </summary>
        public static List<SRPatientNeedInfo> GetPatientsExpectedInFuture(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numMonths)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.ContactManagement"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetPatientsExpectedInFuture(patientFilter, srPatientSearchType, isRealTime, numMonths);
        }
        
        public static void UpdatePatientEligibility(List<SREligibilityInfo> eligibilityInfoList)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.ContactManagement"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Distinct keeps repeated patients from breaking the count comparison: records for
            // patients 4, 4 and 7 yield [4, 7], which must match a count of 2.
            List<int> patientIDs = eligibilityInfoList.Select(obj => obj.PatientID).Distinct().ToList();

            // The whole list is refused if any one patient is out of reach; nothing is written
            // before this check passes.
            if( !IsUserAuthorizedForPatients(patientIDs) )
                throw new SecurityException("Unauthorized access to the requested patients.", MethodBase.GetCurrentMethod().DeclaringType);

            SRDataAccess.UpdatePatientEligibility(eligibilityInfoList);
        }
        #endregion Patient Eligibility/Renewal

        #region Configuration
        /// <summary>
        /// Modify the SR Specific info of the Insurance Provider
        /// </summary>
        /// <param name="insuranceProviders"></param>
        public static void ModifyInsuranceProvidersExtInfo(List<SRInsuranceProvider> insuranceProviders)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Configuration"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Distinct GUIDs, so two entries for the same provider are counted once against the
            // company.
            List<Guid> insuranceProviderGUID = insuranceProviders.Select(p => p.InsuranceProviderGUID).Distinct().ToList();

            if (!IsUserAuthorizedForInsuranceProviders(insuranceProviderGUID))
                throw new SecurityException("Unauthorized access to the requested insurance providers.", MethodBase.GetCurrentMethod().DeclaringType);

            // Runs only after both the Resupply.Configuration permission and the company ownership
            // count have passed.
            SRDataAccess.ModifyInsuranceProvidersExtInfo(insuranceProviders);
        }

        /// <summary>
        /// Modify the SR specific info of the Office
        /// </summary>
        /// <param name="offices"></param>
        public static void ModifyOfficesExtInfo(List<SROffice> offices)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Configuration"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Same pattern as the provider update: distinct office GUIDs, each counted once.
            List<Guid> officeGUIDs = offices.Select(o => o.OfficeGUID).Distinct().ToList();

            if ( !IsUserAuthorizedForOffices(officeGUIDs) )
                throw new SecurityException("Unauthorized access to the requested offices.", MethodBase.GetCurrentMethod().DeclaringType);

            SRDataAccess.ModifyOfficesExtInfo(offices);
        }

        /// <summary>
        /// Updates the Supply Replacement specific Environment and Client info for the Company.
        /// </summary>
        /// <param name="company">SRCompany with Environment and Client Info.</param>
        public static void UpdateCompanyExtInfo(SRCompany company)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Configuration"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            
            SRDataAccess.UpdateCompanyExtInfo(company);
        }

        #endregion Configuration

        #region Patient Contact History
        /// <summary>
        /// numMonths is nullable and forwarded as given, so null reaches the data layer unchanged.
        /// </summary>
        public static List<SRPatientOutreach> GetPatientOutreachByCompany(bool activeOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.ContactStatus"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetPatientOutreachByCompany(activeOnly, patientFilter, isRealTime, numMonths);
        }

        /// <summary>
        /// The date-ranged overload is gated by Resupply.Reports, while the overload without dates
        /// uses Resupply.ContactStatus.
        /// </summary>
        public static List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter, DateTime startDate, DateTime endDate)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Reports"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetPatientOutreachDetailsByCompany(activeOnly,patientFilter, startDate, endDate);
        }

        /// <summary>
        /// Same outreach details without a date range, under the contact-status permission.
        /// </summary>
        public static List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.ContactStatus"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetPatientOutreachDetailsByCompany(activeOnly, patientFilter);
        }
        #endregion Patient Contact History

        #region Orders

        /// <summary>
        /// Chooses the permission by whether a date bound is given: with neither date the caller
        /// needs Resupply.Orders, with either date Resupply.Reports. For example, a caller holding
        /// only Resupply.Orders who passes a start date but no end date is refused, while the same
        /// call without dates succeeds. A two-argument call binds to this overload, since the other
        /// one requires isRealTime.
        /// </summary>
        public static List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, DateTime? startDate = null, DateTime? endDate = null)
        {
            // The Resupply.Orders permission is always consulted first; Resupply.Reports is
            // consulted only when the first clause does not already decide the refusal.
            if (
                (!SecurityFacade.IsAuthorized("Resupply.Orders")
                    && !startDate.HasValue && !endDate.HasValue)
                    ||
                (!SecurityFacade.IsAuthorized("Resupply.Reports")
                    && (startDate.HasValue || endDate.HasValue))
               )
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetOrdersByCompanyID(newAndPendingOnly, patientFilter, startDate, endDate);
        }

        /// <summary>
        /// Unlike the date overload this one always requires Resupply.Orders; numMonths defaults to
        /// -12 and is forwarded unchanged, null included.
        /// </summary>
        public static List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths = -12)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Orders"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetOrdersByCompanyID(newAndPendingOnly, patientFilter, isRealTime, numMonths);
        }
        #endregion Orders

        #region Dashboard
        /// <summary>
        /// Returns the number of dev cap/amt, deferritals, moved outs added to company patient outreach in lst N months
        /// </summary>
        /// <param name="numberOfMonths">No of MOnth to go back</param>
        /// <returns></returns>
        public static List<SRMonthlyOutreachStatistic> GetPatientOutreachStatsByCompanyID(int numberOfMonths)
        {
            // Dashboard statistics need Resupply.Dashboard; numberOfMonths is forwarded without
            // range checks.
            if (!SecurityFacade.IsAuthorized("Resupply.Dashboard"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetPatientOutreachStatsByCompanyID(numberOfMonths);
        }

        public static List<SRMonthlyOrderStatistics> GetOrderStatisticsByCompanyID(int numberOfMonths)
        {
            // Same gate and forwarding as the outreach statistics, for the monthly order figures.
            if (!SecurityFacade.IsAuthorized("Resupply.Dashboard"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetOrderStatisticsByCompanyID(numberOfMonths);
        }

        #endregion Dashboard

        #region Combined

        public static void UpdateOrderInformation(List<SROrderInfo> orders)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Orders"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Orders carry patient GUIDs, so the GUID overload of the patient check is used here.
            List<Guid> patientGUIDs = orders.Select(o => o.PatientGUID ).Distinct().ToList();

            if ( !IsUserAuthorizedForPatients(patientGUIDs) )
                throw new SecurityException("Unauthorized access to the requested patients.", MethodBase.GetCurrentMethod().DeclaringType);
            
            // Reached only after the Resupply.Orders permission and the patient count have both
            // passed.
            SRDataAccess.UpdateOrderInformation(orders);
        }

        public static void UpdateOutreachInformation(List<SROutreach> outreachesList)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.ContactStatus"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Outreach records carry integer patient ids, so distinct ids feed the integer check.
            List<int> patientIDs = outreachesList.Select(o => o.PatientID).Distinct().ToList();

            if ( !IsUserAuthorizedForPatients(patientIDs) )
                throw new SecurityException("Unauthorized access to the requested patients.", MethodBase.GetCurrentMethod().DeclaringType);

            SRDataAccess.UpdateOutreachInformation(outreachesList);
        }

        /// <summary>
        /// Clinical and order notifications share the Resupply.Dashboard gate and differ only in
        /// the data-layer call.
        /// </summary>
        public static List<SRNotification> GetSupplyReplacementClinicalNotifications(int numMonths)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Dashboard"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetSupplyReplacementClinicalNotifications(numMonths);
        }

        public static List<SRNotification> GetSupplyReplacementOrderNotifications(int numMonths)
        {
            if (!SecurityFacade.IsAuthorized("Resupply.Dashboard"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetSupplyReplacementOrderNotifications(numMonths);
        }

        public static void DeleteNotification(Guid notificationGUID)
        {
            // Deleting a notification uses the same dashboard permission as reading notifications.
            if (!SecurityFacade.IsAuthorized("Resupply.Dashboard"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            SRDataAccess.DeleteNotification(notificationGUID);
        }

        public static List<SRWeeklyOutreachStatistics> GetWeeklyOutreachStatistics(DateTime startDate, DateTime endDate)
        {
            // Both dates are forwarded unchanged; their order is not compared here.
            if (!SecurityFacade.IsAuthorized("Resupply.Reports"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetWeeklyOutreachStatistics(startDate, endDate);
        }
        #endregion Combined

        #region TabletPatientSearchMethods

        public static List<SRPatient> GetPatientIDsUsingGuids(List<Guid> patientGUIDs)
        {
            // Maps patient GUIDs to SRPatient records under the base Resupply permission.
            if (!SecurityFacade.IsAuthorized("Resupply"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetPatientIDsUsingGuids(patientGUIDs);
        }

        #endregion

        #region GetMasterEquipmentList

        public static List<SREquipment> GetEquipmentList(EquipmentType equipmentType)
        {
            if (!SecurityFacade.IsAuthorized("Resupply"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Same company resolution as the settings read: 0 when the principal does not carry an
            // EncoreIdentity.
            var encoreIdentity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int companyId = 0;
            if (encoreIdentity != null)
            {
                companyId = encoreIdentity.CompanyId;
            }

            return SRDataAccess.GetEquipmentList(companyId,equipmentType);
        }

        #endregion

        #region SaveMaskPrescription

        public static bool SaveMaskPrescriptionERS(SRPatientMaskPrescription prescription, string username = "")
        {
            // Returns true only when the prescription passes validation and is saved; a validation
            // failure returns false without throwing, while a missing patient or a refused
            // permission throws. A non-blank username marks the call as made for that user: it
            // satisfies the authorization test on its own, stores creator id 0 and is handed to
            // Save.
            bool bSaveSuccess = false;
            // Trim makes a username of spaces count as blank, so such a call still needs the
            // MaskPrescription.Edit permission.
            bool isAuthorized = !string.IsNullOrEmpty(username.Trim()) || SecurityFacade.IsAuthorized("MaskPrescription.Edit");

            if (isAuthorized)
            {
                // The object obtained from DIContext under the MaskPrescription name has its Data
                // filled field by field below, then is validated and saved.
                IMaskPrescription maskPresc = (IMaskPrescription)DIContext.GetObject("MaskPrescription");
                OfficeFacade officeFacade = OfficeFacade.Factory();
                PatientFacade patientFacade = PatientFacade.Factory();

                // A patient must be identified by a non-empty GUID or a non-empty UUID; with
                // neither, SystemException is thrown before anything is saved.
                if (prescription.PatientID != Guid.Empty || !String.IsNullOrEmpty(prescription.PatientUUID))
                {
                    // The GUID wins when both are present; the UUID is used only when the GUID is
                    // empty.
                    if (prescription.PatientID == Guid.Empty && !String.IsNullOrEmpty(prescription.PatientUUID))
                    {
                        maskPresc.Data.PatientID = patientFacade.GetPatientIDByPatientUUID(prescription.PatientUUID);
                    }
                    else
                    {
                        maskPresc.Data.PatientID = patientFacade.GetPatientIDByGuid(prescription.PatientID);
                    }
                }
                else
                {
                    throw new SystemException("Invalid Patient");
                }

                // GetSafeInt and GetSafeString turn the equipment id and description into plain
                // values before they are copied to the prescription's equipment.
                maskPresc.Data.Equipment.ID = prescription.EquipmentID.GetSafeInt();
                maskPresc.Data.Equipment.EquipmentGuid = prescription.EquipmentGUID;
                maskPresc.Data.Equipment.Description = prescription.EquipmentDesc.GetSafeString();

                // The date goes through its string form: it is checked against the SQL datetime
                // range and then parsed back. The patient id must already be set, because the
                // time-zone offset used for the UTC conversion is looked up for that patient.
                if (prescription.PrescriptionDate.ToString().IsSqlDateTime())
                {
                    maskPresc.Data.InteractionTime = prescription.PrescriptionDate.ToString().GetSafeDateTime().ToUTCTime(officeFacade.GetTzOffsetByPatient(maskPresc.Data.PatientID).TimeZoneOffset);    // Passed patientid into GetTzOffsetByPatient so that it returns right offset value irrespectiveof the Encore Header.
                }
                else
                {
                    // Dates that fail the SQL range check are replaced with this fixed constant
                    // date rather than rejected.
                    maskPresc.Data.InteractionTime = new DateTime(2079, 1, 1, 0, 0, 0);
                }

                // to allow both user and mobile users to save the Mask Prescription
                if (string.IsNullOrEmpty(username.Trim()))
                {
                   // The cast requires the thread principal to be an EncorePrincipal; the
                   // signed-in user's id becomes the creator.
                   maskPresc.Data.CreatedByPersonID = ((EncorePrincipal)Thread.CurrentPrincipal).EncoreIdentity.UserId;
                }
                else
                {
                    // Calls made with a username record 0 as the creator id.
                    maskPresc.Data.CreatedByPersonID = 0;
                }

                Physician physician = patientFacade.GetSleepDoctorByPatientId(maskPresc.Data.PatientID);
                // When the patient has no sleep doctor the prescriber id is 0.
                maskPresc.Data.PrescribedByPersonID = (null != physician) ? physician.AssociatedPerson.Id : 0;

                Microsoft.Practices.EnterpriseLibrary.Validation.ValidationResults validResults = maskPresc.ValidationResults;

                // Save runs only on valid data; invalid data leaves the result false.
                if (validResults.IsValid)
                {
                    // The username overload of Save is used whenever a username was supplied.
                    if (string.IsNullOrEmpty(username))
                        maskPresc.Save();
                    else
                        maskPresc.Save(username);
                    bSaveSuccess = true;
                }

            }
            else
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return bSaveSuccess;
        }

        #endregion SaveMaskPrescription

        #region GetAllInsuranceProviders

        /// <summary>
        /// To Get all the Insurance Providers for a given CompanyID. SettingGuid will be NULL for all the providers as per US114
        /// </summary>
        /// <returns></returns>
        public static List<SRInsuranceProvider> GetInsuranceProvidersList()
        {
            // Returns providers from the data layer's without-settings query under the base
            // Resupply permission.
            if (!SecurityFacade.IsAuthorized("Resupply"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetSupplyReplacementInsuranceProvidersWithOutSettings();
        }

        #endregion GetAllInsuranceProviders

        #region GetSurveyDetails

        public static SRMedicareSurveyResponse GetMedicareSurveyByPatientOutreachGUID(Guid PatientOutreachGUID)
        {
            if (!SecurityFacade.IsAuthorized("Resupply"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Looks up the Medicare survey response by the outreach GUID under the base Resupply
            // permission.
            return SRDataAccess.GetMedicareSurveyByPatientOutreachGUID(PatientOutreachGUID);
        }

        #endregion

        #region GetInsuranceProvidersByCompanyId

        /// <summary>
        /// To Get all the Insurance Providers for a given CompanyID. SettingGuid will be NULL for all the providers as per US114
        /// </summary>
        /// <param name="companyId">CompanyId</param>
        /// <returns></returns>
        public static List<SRInsuranceProvider> GetInsuranceProviders(int companyId)
        {
            // The company comes from the argument rather than from the thread identity.
            return SRDataAccess.GetSupplyReplacementInsuranceProviders(companyId);
        }

        #endregion

        #region UpdateQueuedMaskPrescription

        public static bool UpdateQueuedPrescription(SRPatientMaskPrescription prescription, int orderID, string username)
        {
            // Requires MaskPrescription.Edit, the same permission the interactive mask save
            // checks.
            if (!SecurityFacade.IsAuthorized("MaskPrescription.Edit"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // The prescription's QueueID selects the queued entry to add or update for the order
            // and username; the data layer's result is returned.
            return SRDataAccess.AddUpdateQueueMaskPrescription(prescription, orderID, username, prescription.QueueID);
        }

        #endregion

        #region DeleteQueuedMaskPrescription


        public static bool DeleteQueuedItemsforOrder(int OrderId)
        {
            // Returns false for an order with no queued items, otherwise true only if every delete
            // succeeds.
            bool isDeleted = false;

            if (!SecurityFacade.IsAuthorized("MaskPrescription.Edit"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            // Company id 0 is passed with the order id, so the queue lookup is made by order.
            List<SRPatientMaskPrescription> ListMaskPrescription = GetQueueItems(0, OrderId);
            isDeleted = ListMaskPrescription.Count > 0;

            //Delete all the items that are listed for a given OrderID

            foreach (SRPatientMaskPrescription prescription in ListMaskPrescription)
            {
                // The &= on bool does not short-circuit, so a failed delete does not stop the
                // loop: with three items where the second fails, all three deletes are attempted
                // and the result is false.
                isDeleted &= SRDataAccess.DeleteQueueMask(prescription.QueueID);
            }

            return isDeleted;
        }

        public static bool DeleteQueuedItem(int QueueId)
        {
            // Deletes one queue entry by id and returns the data layer's result.
            return SRDataAccess.DeleteQueueMask(QueueId);
        }
        #endregion

        #region GetQueuedItems


        /// <summary>
        /// gets the mask/humidifier prescription data that were queued up in Encore while submitting the order
        /// </summary>
        /// <param name="companyID">The company ID of the company performing the query</param>
        /// <param name="orderID">Orders ID to query</param>
        /// <returns>Returns a list of all the mask/humidifier prescription under the corresponding order id</returns>
        public static List<SRPatientMaskPrescription> GetQueueItems(int companyID = 0, int orderID = 0)
        {
            // Both filters default to 0 and are forwarded as given; DeleteQueuedItemsforOrder
            // calls this with company 0 and an order id.
            return SRDataAccess.GetQueueItems(companyID, orderID);  
        }

        #endregion
        
        #region GetIneligiblePatientList

        public static List<SRIneligiblePatient> GetIneligiblePatients(PatientSearchType patientFilter)
        {
            // The ineligible-patient report uses the Resupply.Reports permission like the other
            // report reads.
            if (!SecurityFacade.IsAuthorized("Resupply.Reports"))
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);

            return SRDataAccess.GetIneligiblePatients(patientFilter);
        }

        #endregion
    }
}
