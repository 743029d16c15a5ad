using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.SR;

namespace Encore.DAL.Interface.SupplyReplacement
{
    /// <summary>
    /// Data access of supply replacement (resupply). Without a company argument it works on the signed-in user's
    /// company and, where a PatientSearchType is given, on the patients the user sees under it.
    /// </summary>
    public interface ISupplyReplacementDataAccess
    {
        /// <summary>How many of the patients are of the company.</summary>
        int GetUserPatientAccessCount(List<int> patientIDs);

        /// <summary>How many of the patients are of the company.</summary>
        int GetUserPatientAccessCount(List<Guid> patientGUIDs);

        /// <summary>How many of the insurance providers are of the company.</summary>
        int GetInsuranceProvidersInCompanyCount(List<Guid> insuranceProviderGUIDs);

        /// <summary>How many of the offices are of the company.</summary>
        int GetOfficesInCompanyCount(List<Guid> officeGUIDs);

        /// <summary>The resupply settings of a company; null when there is no such company.</summary>
        SRCompany GetSupplyReplacementCompanySettings(int companyId);

        /// <summary>Stores the client and environment settings for the company.</summary>
        void UpdateCompanyExtInfo(SRCompany company);

        /// <summary>The active offices with their resupply setting.</summary>
        List<SROffice> GetSupplyReplacementOffices();

        /// <summary>Stores the resupply setting of each office of the company.</summary>
        void ModifyOfficesExtInfo(List<SROffice> offices);

        /// <summary>The insurance providers with their resupply setting.</summary>
        List<SRInsuranceProvider> GetSupplyReplacementInsuranceProviders();

        /// <summary>The insurance providers of a company with their resupply setting.</summary>
        List<SRInsuranceProvider> GetSupplyReplacementInsuranceProviders(int companyId);

        /// <summary>The insurance providers without their resupply setting.</summary>
        List<SRInsuranceProvider> GetSupplyReplacementInsuranceProvidersWithOutSettings();

        /// <summary>Stores the resupply setting of each insurance provider of the company.</summary>
        void ModifyInsuranceProvidersExtInfo(List<SRInsuranceProvider> insuranceProviders);

        /// <summary>The active items of a company's equipment list.</summary>
        List<SREquipment> GetEquipmentList(int companyId, EquipmentType equipmentType);

        /// <summary>
        /// Active patients of the kind whose eligibility is to be entered: none entered yet or eligible until a time passed
        /// (now, or the start of today when not real time); at most numRowsToGet (negative: all).
        /// </summary>
        List<SRPatientNeedInfo> GetPatientsAwaitingInfoEntry(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numRowsToGet);

        /// <summary>Active patients of the kind whose eligibility ends within the months to come.</summary>
        List<SRPatientNeedInfo> GetPatientsExpectedInFuture(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numMonths);

        /// <summary>Stores (replaces) the eligibility of each patient.</summary>
        void UpdatePatientEligibility(List<SREligibilityInfo> eligibilityInfoList);

        /// <summary>The patients entered as not eligible.</summary>
        List<SRIneligiblePatient> GetIneligiblePatients(PatientSearchType patientFilter);

        /// <summary>The company's patients of the guids.</summary>
        List<SRPatient> GetPatientIDsUsingGuids(List<Guid> patientGUIDs);

        /// <summary>The contacts (active ones only) of the last months (null: all), newest first.</summary>
        List<SRPatientOutreach> GetPatientOutreachByCompany(bool activeOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths);

        /// <summary>The contacts (active ones only) with their details from the start through the end date, newest first.</summary>
        List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter, DateTime startDate, DateTime endDate);

        /// <summary>The contacts (active ones only) with their details, newest first.</summary>
        List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter);

        /// <summary>Records new contacts (setting their guids) and updates the recorded ones, with the signed-in user's name.</summary>
        void UpdateOutreachInformation(List<SROutreach> outreachesList);

        /// <summary>The Medicare survey answers of a contact; null when none were given.</summary>
        SRMedicareSurveyResponse GetMedicareSurveyByPatientOutreachGUID(Guid patientOutreachGUID);

        /// <summary>The contacts of the current month and the months before it, counted by month and status.</summary>
        List<SRMonthlyOutreachStatistic> GetPatientOutreachStatsByCompanyID(int numberOfMonths);

        /// <summary>The contacts from the start through the end date, counted by week and status.</summary>
        List<SRWeeklyOutreachStatistics> GetWeeklyOutreachStatistics(DateTime startDate, DateTime endDate);

        /// <summary>The orders (new and pending ones only) from the start through the end date where given, newest first.</summary>
        List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, DateTime? startDate, DateTime? endDate);

        /// <summary>The orders (new and pending ones only) of the last months (null: all), newest first.</summary>
        List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths);

        /// <summary>
        /// Records new orders (setting their ids) and updates the recorded ones; each makes a resupply notification
        /// about its patient.
        /// </summary>
        void UpdateOrderInformation(List<SROrderInfo> orders);

        /// <summary>The orders of the current month and the months before it, counted by month and status.</summary>
        List<SRMonthlyOrderStatistics> GetOrderStatisticsByCompanyID(int numberOfMonths);

        /// <summary>The compliance and therapy notifications of the company's patients of the last months.</summary>
        List<SRNotification> GetSupplyReplacementClinicalNotifications(int numMonths);

        /// <summary>The resupply (order) notifications of the company's patients of the last months.</summary>
        List<SRNotification> GetSupplyReplacementOrderNotifications(int numMonths);

        /// <summary>Deletes a notification of the company's patients.</summary>
        void DeleteNotification(Guid notificationGUID);

        /// <summary>
        /// Queues a mask prescription of a patient of the company with an order (queueID 0, setting its id) or changes
        /// the queued one; false when there is no such patient or queued item.
        /// </summary>
        bool AddUpdateQueueMaskPrescription(SRPatientMaskPrescription prescription, int orderID, string username, int queueID);

        /// <summary>The mask prescriptions queued for a company (0: the signed-in user's) and order (0: any).</summary>
        List<SRPatientMaskPrescription> GetQueueItems(int companyID, int orderID);

        /// <summary>Deletes a queued mask prescription of the company; false when there is none.</summary>
        bool DeleteQueueMask(int queueID);
    }
}
