using System;
using System.Collections.Generic;
using Encore.DataContainers.PatientRecalculation;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the queue of patients whose summarized therapy data is to be rebuilt.
    /// </summary>
    public interface IRecalculationDataAccess
    {
        /// <summary>The patients of an office or of a company.</summary>
        IList<int> GetPatientIds(int? officeId, int? companyId);

        /// <summary>Queues the patients (one item each).</summary>
        void AddToQueue(IEnumerable<int> patientIds, RecalculationTypes type, DateTime? startTime, DateTime? endTime, int attempt, int priority);

        /// <summary>Locks and hands out up to the count of unlocked items of at least the priority, highest priority and oldest first.</summary>
        IList<RecalculationItem> LockItems(int count, int priority);

        /// <summary>The patient's items with their state and place in the queue, oldest first.</summary>
        IList<Tuple<RecalculationItem, bool, long>> GetPatientItems(int patientId);

        /// <summary>The office's patients and how many of them are queued.</summary>
        Tuple<int, int> GetOfficeQueueCounts(int officeId);

        void DeleteItem(long queueId);

        /// <summary>Deletes the patient's unlocked items.</summary>
        void DeletePatientItems(int patientId);

        /// <summary>Unlocks the items; false when one of them was not locked.</summary>
        bool UnlockItems(IList<long> queueIds);

        /// <summary>Unlocks the items locked before the time; returns their ids.</summary>
        IList<long> UnlockItemsLockedBefore(DateTime time);
    }
}
