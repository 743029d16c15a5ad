using System;
using System.Reflection;
using System.Collections.Generic;
using Encore.Logger;
using Encore.DataContainers;
using Encore.DataContainers.Settings;
using Encore.DataContainers.PatientRecalculation;
using Encore.BL.Wrappers;
using Encore.BL.TherapyData.PTD;

namespace Encore.BL.Facades
{
    /// <summary>
    /// Summary description for PatientRecalculationFacade.
    /// </summary>
    public static class PatientRecalculationFacade
    {


        #region  Patient Recalculation Methods

        /// <summary>
        /// GetPatientRecalculationQueueItems: This method gets the patient recalculation queue items
        /// </summary>
        /// <param name="getJobs"></param>
        /// <returns></returns>
        public static IList<RecalculationItem> GetPatientRecalculationQueueItems(int getJobs, int priority)
        {
            // Thin pass-through like the rest of this class. No authorization check or validation
            // is done here, so getJobs and priority reach PatientRecalculation unchanged.
            return PatientRecalculation.GetPatientRecalculationQueueItems(getJobs, priority);
        }

        /// <summary>
        /// GetOfficeRecalculationStatus: This method grabs the office recalculation status
        /// </summary>
        /// <param name="officeId"></param>
        /// <param name="isRecalculating"></param>
        /// <param name="percentComplete"></param>
        /// <returns></returns>
        public static bool GetOfficeRecalculationStatus(int officeId, out bool isRecalculating, out int percentComplete)
        {
            return PatientRecalculation.GetOfficeRecalculationStatus(officeId, out isRecalculating, out percentComplete);
        }

        /// <summary>
        /// GetPatientRecalculationStatus: This method grabs the patient recalculation status.
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="isRecalculating"></param>
        public static void GetPatientRecalculationStatus(int patientId, bool getPlaceInQueue, out bool isRecalculating, out long placeInQueue, out bool isLocked, out long queueId)
        {
            PatientRecalculation.GetPatientRecalculationStatus(patientId, getPlaceInQueue, out isRecalculating, out placeInQueue, out isLocked, out queueId);
        }

        /// <summary>
        /// IsPatientRecalculating: This method determines if the patient is recalculating based on the application tables
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static bool IsPatientRecalculating(int patientId)
        {
            // Both flags start false, so the catch path still returns false if the status lookup
            // throws before writing its out values.
            bool isLocked = false;
            bool isRecalculating = false;
            try
            {
                long placeInQueue;
                long queueId;

                // isLocked is still false here and fills the getPlaceInQueue argument, so no place
                // in queue is asked for. placeInQueue, queueId and the returned isLocked are
                // thrown away.
                PatientRecalculation.GetPatientRecalculationStatus(patientId, isLocked, out isRecalculating, out placeInQueue, out isLocked, out queueId);
            }
            catch (System.Exception ex)
            {
                // Failures are logged and swallowed, so callers get false instead of an exception.
                // A caller cannot tell "not recalculating" apart from "status could not be read".
                Log.LogError("Could not determine if patient is recalculating therapy data for patient: " + patientId, ex, MethodBase.GetCurrentMethod().DeclaringType);
            }
            return isRecalculating;
        }

        /// <summary>
        /// ProcessQueueItem
        /// </summary>
        /// <param name="item"></param>
        public static RecalculationErrorStatus ProcessQueueItem(RecalculationItem item)
        {
            return PatientRecalculation.ProcessQueueItem(item);
        }

        /// <summary>
        /// AddPatientToRecalculationQueue
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="type"></param>
        public static void AddPatientToRecalculationQueue(int patientId, RecalculationTypes type, DateTime? startTime, DateTime? endTime, int? recalculationAttempt)
        {
            PatientRecalculation.AddPatientToRecalculationQueue(patientId, type, startTime, endTime, recalculationAttempt);
        }

        /// <summary>
        /// AddPatientToRecalculationQueue
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="type"></param>
        public static void AddPatientToRecalculationQueue(int patientId, RecalculationTypes type)
        {
            DateTime? startDate = null;
            DateTime? endDate = null;
            // Same as calling the five-argument overload with no start, no end and attempt 1.
            PatientRecalculation.AddPatientToRecalculationQueue(patientId, type, startDate, endDate, 1);
        }

        /// <summary>
        /// AddPatientsToRecalculationQueue
        /// </summary>
        /// <param name="officeId"></param>
        /// <param name="type"></param>
        public static void AddPatientsByOfficeToRecalculationQueue(int officeId, RecalculationTypes type)
        {
            PatientRecalculation.AddPatientsByOfficeToRecalculationQueue(officeId, type);
        }

        /// <summary>
        /// AddPatientsToRecalculationQueue
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="type"></param>
        public static void AddPatientsByCompanyToRecalculationQueue(int companyId, RecalculationTypes type)
        {
            PatientRecalculation.AddPatientsByCompanyToRecalculationQueue(companyId, type);
        }

        /// <summary>
        /// DeleteRecalculationQueueItem
        /// </summary>
        /// <param name="queueId"></param>
        public static void DeleteRecalculationQueueItem(long queueId)
        {
            PatientRecalculation.DeleteRecalculationQueueItem(queueId);
        }

        /// <summary>
        /// RecoverStalledRecalculationJobs
        /// </summary>
        /// <param name="timeOutInHours"></param>
        /// <returns></returns>
        public static IList<long> RecoverStalledRecalculationJobs(int timeOutInHours)
        {
            return PatientRecalculation.RecoverStalledRecalculationJobs(timeOutInHours);
        }

        /// <summary>
        /// RecalculateTherapyDataByPatient: (used for a manual user initiated recalculation)
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="recalcType"></param>
        /// <param name="status"></param>
        public static void RecalculateTherapyDataByPatient(int patientId, RecalculationTypes recalcType, out RecalculationErrorStatus status)
        {
            PatientRecalculation.RecalculateTherapyDataByPatient(patientId, recalcType, out status);
        }

        /// <summary>
        /// UnlockRecalculationQueueItems: This unlocks queue items using their queue ID numbers.
        /// </summary>
        /// <param name="queueIds"></param>
        /// <returns></returns>
        public static bool UnlockRecalculationQueueItems(IList<long> queueIds)
        {
            return PatientRecalculation.UnlockRecalculationQueueItems(queueIds);
        }

        /// <summary>
        /// CleanSummarizedDataCache: This method removes stale data from the summarized data cache.
        ///                           stale data is any data over 60 days old. DATA >= 61 days old
        /// </summary>
        public static void CleanSummarizedDataCache()
        {
            PatientRecalculation.CleanSummarizedDataCache();
        }

        /// <summary>
        /// CleanSummarizedDataCache: This method removes stale data from the summarized data cache that is older
        ///                           than the provided number of days. (i.e. >= expiration + 1)
        /// </summary>
        public static void CleanSummarizedDataCache(int summarizedCacheExpirationInDays)
        {
            // By the rule above, an expiration of 30 removes data that is 31 or more days old.
            PatientRecalculation.CleanSummarizedDataCache(summarizedCacheExpirationInDays);
        }
        #endregion  Patient Recalculation Methods
    }
}
