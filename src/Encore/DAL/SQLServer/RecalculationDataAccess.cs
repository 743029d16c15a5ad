/*
 * Keeps a queue of patient recalculation items in SQLite: items are added per patient and claimed
 * in priority order by stamping LockedAt. Claimed items are later deleted or released, either one
 * by one or by age, after which LockItems can claim them again. Other methods report on the queue
 * for one patient or one office. Each method opens and disposes its own connection, so the methods
 * share no state except the database rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers.PatientRecalculation;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of the recalculation queue; an item is locked while it is being processed.
    /// </summary>
    public class RecalculationDataAccess : IRecalculationDataAccess
    {
        /// <summary>
        /// Aliases QueueItemId to QueueId so Dapper maps it onto RecalculationItem.QueueId; both
        /// LockItems and GetPatientItems select these columns.
        /// </summary>
        private const string ItemColumns =
            "QueueItemId AS QueueId, PatientId, Priority, RecalculationType, StartTime, EndTime, Attempt";

        /// <summary>
        /// A null filter places no limit, so with both arguments null every patient id is returned.
        /// </summary>
        public IList<int> GetPatientIds(int? officeId, int? companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<int>("SELECT PatientId FROM Patient WHERE (@officeId IS NULL OR OfficeId = @officeId) AND (@companyId IS NULL OR CompanyId = @companyId)",
                    new { officeId, companyId }).ToList();
            }
        }

        /// <summary>
        /// Dapper runs the insert once for each element of the sequence, so an empty sequence
        /// inserts nothing; all rows share the same priority, type (stored as its int value), times
        /// and attempt.
        /// </summary>
        public void AddToQueue(IEnumerable<int> patientIds, RecalculationTypes type, DateTime? startTime, DateTime? endTime, int attempt, int priority)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute(
                    @"INSERT INTO RecalculationQueue (PatientId, Priority, Created, RecalculationType, StartTime, EndTime, Attempt)
                      VALUES (@patientId, @priority, datetime('now'), @type, @startTime, @endTime, @attempt)",
                    patientIds.Select(patientId => new { patientId, priority, type = (int)type, startTime, endTime, attempt }));
            }
        }

        /// <summary>
        /// Claims up to count unlocked items whose Priority is at least the given threshold,
        /// highest priority first and, within a priority, lowest QueueItemId first.
        /// </summary>
        public IList<RecalculationItem> LockItems(int count, int priority)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                List<RecalculationItem> items = connection.Query<RecalculationItem>(
                    "SELECT " + ItemColumns + @" FROM RecalculationQueue WHERE LockedAt IS NULL AND Priority >= @priority
                      ORDER BY Priority DESC, QueueItemId LIMIT @count", new { count, priority }).ToList();
                // another worker may have locked an item since it was read: only the items this update locks are returned
                List<long> locked = connection.Query<long>("UPDATE RecalculationQueue SET LockedAt = datetime('now') WHERE QueueItemId IN @ids AND LockedAt IS NULL RETURNING QueueItemId",
                    new { ids = items.Select(i => i.QueueId) }).ToList();
                // Filtering the read items keeps the priority order of the SELECT, which the
                // UPDATE's RETURNING list does not promise.
                return items.Where(i => locked.Contains(i.QueueId)).ToList();
            }
        }

        /// <summary>
        /// For each item of the patient, returns the item, whether it is locked, and how many queue
        /// items, for any patient and locked or not, come before it in LockItems order.
        /// </summary>
        public IList<Tuple<RecalculationItem, bool, long>> GetPatientItems(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Ahead example: for an item with Priority 5 and id 10, rows (Priority 7, id 3)
                // and (Priority 5, id 8) each count, giving 2.
                return connection.Query(
                    "SELECT " + ItemColumns + @", LockedAt IS NOT NULL AS IsLocked,
                            (SELECT COUNT(*) FROM RecalculationQueue o WHERE o.Priority > q.Priority OR (o.Priority = q.Priority AND o.QueueItemId < q.QueueItemId)) AS Ahead
                      FROM RecalculationQueue q WHERE PatientId = @patientId ORDER BY QueueItemId", new { patientId })
                    .Select(row => (Tuple<RecalculationItem, bool, long>)Tuple.Create(new RecalculationItem
                    {
                        QueueId = (long)row.QueueId, PatientId = (int)row.PatientId,
                        RecalculationType = (RecalculationTypes)(int)row.RecalculationType
                    }, row.IsLocked != 0, (long)row.Ahead)).ToList();
            }
        }

        /// <summary>
        /// Returns the office's patient count and how many of those patients have at least one
        /// queue item, locked or not.
        /// </summary>
        public Tuple<int, int> GetOfficeQueueCounts(int officeId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Queued counts each patient once however many items it has: three patients, one
                // of them with two items, gives (3, 1).
                var counts = connection.QuerySingle(
                    @"SELECT COUNT(*) AS Patients, COUNT(CASE WHEN EXISTS (SELECT 1 FROM RecalculationQueue q WHERE q.PatientId = pa.PatientId) THEN 1 END) AS Queued
                      FROM Patient pa WHERE pa.OfficeId = @officeId", new { officeId });
                return Tuple.Create((int)counts.Patients, (int)counts.Queued);
            }
        }

        public void DeleteItem(long queueId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("DELETE FROM RecalculationQueue WHERE QueueItemId = @queueId", new { queueId });
            }
        }

        /// <summary>
        /// Only unlocked items are deleted, so items a worker is processing stay in the queue.
        /// </summary>
        public void DeletePatientItems(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("DELETE FROM RecalculationQueue WHERE PatientId = @patientId AND LockedAt IS NULL", new { patientId });
            }
        }

        /// <summary>
        /// Returns true only when every id in the list went from locked to unlocked.
        /// </summary>
        public bool UnlockItems(IList<long> queueIds)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The locked ids are released even when the result is false: for [4, 7] where only
                // item 4 is locked, item 4 is unlocked, 1 != 2, and the method returns false.
                return connection.Execute("UPDATE RecalculationQueue SET LockedAt = NULL WHERE QueueItemId IN @queueIds AND LockedAt IS NOT NULL", new { queueIds }) == queueIds.Count;
            }
        }

        /// <summary>
        /// Returns the ids of the items whose lock is older than the given time and clears their
        /// locks, which lets LockItems claim them again.
        /// </summary>
        public IList<long> UnlockItemsLockedBefore(DateTime time)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                List<long> ids = connection.Query<long>("SELECT QueueItemId FROM RecalculationQueue WHERE LockedAt < @time", new { time }).ToList();
                connection.Execute("UPDATE RecalculationQueue SET LockedAt = NULL WHERE QueueItemId IN @ids", new { ids });
                return ids;
            }
        }
    }
}
