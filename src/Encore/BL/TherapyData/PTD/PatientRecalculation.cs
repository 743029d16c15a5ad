using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.DataParsing;
using Encore.BL.Summarization;
using Encore.DAL.Interface;
using Encore.DataContainers.PatientRecalculation;
using Encore.DI;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.TherapyData.PTD
{
    /// <summary>
    /// Rebuilds patients' summarized therapy data (their therapy days) from their sessions, through the
    /// recalculation queue. Storing therapy data queues the patient; processing an item rebuilds its days.
    /// </summary>
    public static class PatientRecalculation
    {
        /// <summary>How many days summarized data is kept before it is rebuilt.</summary>
        private const int DefaultCacheExpirationDays = 30;

        private static IRecalculationDataAccess Queue
        {
            get { return (IRecalculationDataAccess)DIContext.GetObject("RecalculationDataAccess"); }
        }

        public static IList<RecalculationItem> GetPatientRecalculationQueueItems(int getJobs, int priority)
        {
            return Queue.LockItems(getJobs, priority);
        }

        /// <summary>Whether the office's patients are queued and how many of them are not; false when the office has no patients.</summary>
        public static bool GetOfficeRecalculationStatus(int officeId, out bool isRecalculating, out int percentComplete)
        {
            Tuple<int, int> counts = Queue.GetOfficeQueueCounts(officeId);
            isRecalculating = counts.Item2 > 0;
            percentComplete = counts.Item1 > 0 ? 100 * (counts.Item1 - counts.Item2) / counts.Item1 : 100;
            return counts.Item1 > 0;
        }

        /// <summary>Whether the patient is queued, its item being processed (else its first), whether it is locked and how many items are ahead of it.</summary>
        public static void GetPatientRecalculationStatus(int patientId, bool getPlaceInQueue, out bool isRecalculating, out long placeInQueue,
            out bool isLocked, out long queueId)
        {
            var first = Queue.GetPatientItems(patientId).OrderByDescending(i => i.Item2).FirstOrDefault();
            isRecalculating = first != null;
            isLocked = first != null && first.Item2;
            queueId = first != null ? first.Item1.QueueId : 0;
            placeInQueue = first != null && getPlaceInQueue ? first.Item3 : 0;
        }

        /// <summary>Rebuilds the item's patient and takes the item off the queue.</summary>
        public static RecalculationErrorStatus ProcessQueueItem(RecalculationItem item)
        {
            RecalculationErrorStatus status;
            RecalculateTherapyDataByPatient(item.PatientId, item.RecalculationType, out status);
            Queue.DeleteItem(item.QueueId);
            return status;
        }

        public static void AddPatientToRecalculationQueue(int patientId, RecalculationTypes type, DateTime? startTime, DateTime? endTime, int? recalculationAttempt)
        {
            Queue.AddToQueue(new[] { patientId }, type, startTime, endTime, recalculationAttempt ?? 1, 1);
        }

        /// <summary>Queues every patient of the office, behind single patients.</summary>
        public static void AddPatientsByOfficeToRecalculationQueue(int officeId, RecalculationTypes type)
        {
            Queue.AddToQueue(Queue.GetPatientIds(officeId, null), type, null, null, 1, 0);
        }

        /// <summary>Queues every patient of the company, behind single patients.</summary>
        public static void AddPatientsByCompanyToRecalculationQueue(int companyId, RecalculationTypes type)
        {
            Queue.AddToQueue(Queue.GetPatientIds(null, companyId), type, null, null, 1, 0);
        }

        public static void DeleteRecalculationQueueItem(long queueId)
        {
            Queue.DeleteItem(queueId);
        }

        /// <summary>Hands back to the queue the items locked longer than the time-out; returns their ids.</summary>
        public static IList<long> RecoverStalledRecalculationJobs(int timeOutInHours)
        {
            return Queue.UnlockItemsLockedBefore(DateTime.UtcNow.AddHours(-timeOutInHours));
        }

        /// <summary>
        /// Rebuilds the patient's therapy days from all its sessions (by its start-of-day hour and time zone), and its
        /// best 30 days of compliance when asked; the patient's waiting queue items are then done.
        /// </summary>
        public static void RecalculateTherapyDataByPatient(int patientId, RecalculationTypes recalcType, out RecalculationErrorStatus status)
        {
            var demographics = ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientDemographics(patientId);
            if (demographics == null)
            {
                status = RecalculationErrorStatus.PatientNotFound;
                return;
            }
            ITherapyDataAccess therapyData = (ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess");
            List<SummarizedTherapyDay> days = new List<SummarizedTherapyDay>();
            int startOfDayHour = DataStore.GetStartOfDayHour(patientId);
            foreach (PatientTherapyDeviceData ptd in therapyData.GetPatientTherapyData(patientId))
            {
                TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);
                days.AddRange(TherapyDataSummarizer.Summarize(ptd.Sessions, startOfDayHour, demographics.TimeZoneOffset, ptd.SerialNumber));
            }
            // A day used on two devices keeps the device of the most use.
            therapyData.ReplaceSummaries(patientId, days.GroupBy(d => d.Date).Select(g => g.OrderByDescending(d => d.UsageHours).First()).OrderBy(d => d.Date).ToList());
            if (recalcType == RecalculationTypes.SummariesAndCompliance)
            {
                SummarizedTherapyDataRetriever.UpdateBest30in90DaysCompliance(patientId, false);
            }
            Queue.DeletePatientItems(patientId);
            status = RecalculationErrorStatus.Success;
        }

        public static bool UnlockRecalculationQueueItems(IList<long> queueIds)
        {
            return Queue.UnlockItems(queueIds);
        }

        public static void CleanSummarizedDataCache()
        {
            CleanSummarizedDataCache(DefaultCacheExpirationDays);
        }

        /// <summary>Drops the therapy days calculated longer ago than the days given, and queues their patients to rebuild them.</summary>
        public static void CleanSummarizedDataCache(int summarizedCacheExpirationInDays)
        {
            IList<int> patients = ((ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess")).DeleteSummariesCalculatedBefore(DateTime.UtcNow.AddDays(-summarizedCacheExpirationInDays));
            Queue.AddToQueue(patients, RecalculationTypes.Summaries, null, null, 1, 0);
        }
    }
}
