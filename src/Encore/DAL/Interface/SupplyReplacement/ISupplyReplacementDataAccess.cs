using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.SR;

namespace Encore.DAL.Interface.SupplyReplacement
{
    /// <summary>
    /// Data access of supply replacement (resupply): without a company argument, of the signed-in user's company and the
    /// patients the user sees under the PatientSearchType.
    /// </summary>
    public interface ISupplyReplacementDataAccess
    {
        /// <summary>How many of the patients are of the company.</summary>
        int GetUserPatientAccessCount(List<int> patientIDs);

        /// <summary>How many of the patients are of the company.</summary>
        int GetUserPatientAccessCount(List<Guid> patientGUIDs);

        /// <summary>How many of the providers are of the company.</summary>
        int GetInsuranceProvidersInCompanyCount(List<Guid> insuranceProviderGUIDs);

        /// <summary>How many of the offices are of the company.</summary>
        int GetOfficesInCompanyCount(List<Guid> officeGUIDs);

        /// <summary>A company's settings; null until any is stored.</summary>
        SRCompany GetSupplyReplacementCompanySettings(int companyId);

        /// <summary>Stores the company's settings.</summary>
        void UpdateCompanyExtInfo(SRCompany company);

        /// <summary>Stores a company's supply-replacement switch and outreach account.</summary>
        void EnableCompanyForSR(SRCompany company);

        /// <summary>
        /// The outreach accounts from which EnableCompanyForSR can store one for a company.
        /// </summary>
        IEnumerable<SROutreachEngineAccount> GetSROutreachEngineAccounts();

        /// <summary>Stores which of the company's items supply replacement offers.</summary>
        /// <exception cref="System.ArgumentException">when an item is not on the company's lists.</exception>
        void UpdateEquipments(int companyId, List<SREquipment> equipments);

        /// <summary>The active offices with their setting.</summary>
        List<SROffice> GetSupplyReplacementOffices();

        /// <summary>Stores the setting of each office of the company.</summary>
        void ModifyOfficesExtInfo(List<SROffice> offices);

        /// <summary>The providers with their setting.</summary>
        List<SRInsuranceProvider> GetSupplyReplacementInsuranceProviders();

        /// <summary>A company's providers with their setting.</summary>
        List<SRInsuranceProvider> GetSupplyReplacementInsuranceProviders(int companyId);

        /// <summary>The providers without their setting.</summary>
        List<SRInsuranceProvider> GetSupplyReplacementInsuranceProvidersWithOutSettings();

        /// <summary>Stores the setting of each provider of the company.</summary>
        void ModifyInsuranceProvidersExtInfo(List<SRInsuranceProvider> insuranceProviders);

        /// <summary>The company's active items of the equipment list, each marked when supply replacement offers it.</summary>
        List<SREquipment> GetEquipmentList(int companyId, EquipmentType equipmentType);

        /// <summary>
        /// Active patients of the kind with no eligibility entered or one ended (by now, or the start of today when not
        /// real time); at most numRowsToGet (negative: all).
        /// </summary>
        List<SRPatientNeedInfo> GetPatientsAwaitingInfoEntry(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numRowsToGet);

        /// <summary>Active patients of the kind whose eligibility ends within the months.</summary>
        List<SRPatientNeedInfo> GetPatientsExpectedInFuture(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numMonths);

        /// <summary>Stores (replaces) each patient's eligibility.</summary>
        void UpdatePatientEligibility(List<SREligibilityInfo> eligibilityInfoList);

        /// <summary>
        /// The ineligible patients among those the signed-in user sees under the patient filter.
        /// </summary>
        List<SRIneligiblePatient> GetIneligiblePatients(PatientSearchType patientFilter);

        /// <summary>
        /// Maps patient guids to patients of the company. Compare the guid overload of
        /// GetUserPatientAccessCount, which only counts them.
        /// </summary>
        List<SRPatient> GetPatientIDsUsingGuids(List<Guid> patientGUIDs);

        /// <summary>The contacts (active only) of the last months (null: all), newest first.</summary>
        List<SRPatientOutreach> GetPatientOutreachByCompany(bool activeOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths);

        /// <summary>The contacts (active only) with details, from the start through the end date.</summary>
        List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter, DateTime startDate, DateTime endDate);

        /// <summary>The contacts (active only) with details, newest first.</summary>
        List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter);

        /// <summary>Records new contacts (setting their guids) and updates recorded ones, by the signed-in user.</summary>
        void UpdateOutreachInformation(List<SROutreach> outreachesList);

        /// <summary>A contact's Medicare survey answers; null when none were given.</summary>
        SRMedicareSurveyResponse GetMedicareSurveyByPatientOutreachGUID(Guid patientOutreachGUID);

        /// <summary>The contacts of the last months (this one included), counted by month and status.</summary>
        List<SRMonthlyOutreachStatistic> GetPatientOutreachStatsByCompanyID(int numberOfMonths);

        /// <summary>The contacts from the start through the end date, counted by week and status.</summary>
        List<SRWeeklyOutreachStatistics> GetWeeklyOutreachStatistics(DateTime startDate, DateTime endDate);

        /// <summary>The orders (new and pending only) from the start through the end date, where given.</summary>
        List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, DateTime? startDate, DateTime? endDate);

        /// <summary>The orders (new and pending only) of the last months (null: all).</summary>
        List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths);

        /// <summary>Records new orders (setting their ids) and updates recorded ones, each with a resupply notification.</summary>
        void UpdateOrderInformation(List<SROrderInfo> orders);

        /// <summary>The orders of the last months (this one included), counted by month and status.</summary>
        List<SRMonthlyOrderStatistics> GetOrderStatisticsByCompanyID(int numberOfMonths);

        /// <summary>The compliance and therapy notifications of the last months.</summary>
        List<SRNotification> GetSupplyReplacementClinicalNotifications(int numMonths);

        /// <summary>The resupply (order) notifications of the last months.</summary>
        List<SRNotification> GetSupplyReplacementOrderNotifications(int numMonths);

        /// <summary>
        /// Deletes one notification, found by its guid.
        /// </summary>
        void DeleteNotification(Guid notificationGUID);

        /// <summary>Queues a mask prescription with an order (queueID 0; sets its id) or changes a queued one; false when none is.</summary>
        bool AddUpdateQueueMaskPrescription(SRPatientMaskPrescription prescription, int orderID, string username, int queueID);

        /// <summary>The mask prescriptions queued for a company (0: the user's) and order (0: any).</summary>
        List<SRPatientMaskPrescription> GetQueueItems(int companyID, int orderID);

        /// <summary>Deletes a queued mask prescription of the company; false when there is none.</summary>
        bool DeleteQueueMask(int queueID);
    }
}
