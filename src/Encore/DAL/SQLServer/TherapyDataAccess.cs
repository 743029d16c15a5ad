/*
 * Stores device downloads in an SQLite database as an Interaction row plus child rows (therapy
 * sessions, waveforms, raw bytes, performance codes, compliance records) and reads them back by
 * interaction or by patient. Each method opens its own connection, and writes that span several
 * tables run as separate statements on that connection. Per-day summaries live in
 * SummarizedTherapyDay: each patient's set is replaced as a whole, and InsertInteraction queues
 * the patient in RecalculationQueue. Rejected downloads share one table, told apart by Kind, with
 * their messages in a child table. Lists of numbers, such as waveform samples and daily usage
 * minutes, are stored as comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Microsoft.Data.Sqlite;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of stored therapy data. A waveform's samples are stored as comma-separated text.
    /// </summary>
    public class TherapyDataAccess : ITherapyDataAccess
    {
        /// <summary>
        /// Shared by the session insert and both session reads. Its order must match the VALUES
        /// list in InsertInteraction.
        /// </summary>
        private const string SessionColumns = "Start, UsageMinutes, BlowerMinutes, AveragePressure, Pressure90, AverageLeak, ApneaCount, HypopneaCount";

        public int InsertInteraction(int patientId, string interactionType, TransportTypes transportType, PatientTherapyDeviceData therapyData,
            byte[] rawData, string modemEncoreID, string userName, bool skipStoredSessions)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The Interaction row is written first so that RETURNING supplies the id every
                // child row needs; datetime('now') stamps the time in UTC.
                int interactionId = connection.ExecuteScalar<int>(
                    @"INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime, UserName, TransportType, SerialNumber, ModelNumber, FirmwareVersion, ModemEncoreID)
                      VALUES (@guid, @patientId, @interactionType, datetime('now'), @userName, @transportType, @SerialNumber, @ModelNumber, @FirmwareVersion, @modemEncoreID)
                      RETURNING InteractionId",
                    new { guid = Guid.NewGuid(), patientId, interactionType, userName, transportType = (int)transportType, therapyData.SerialNumber,
                          therapyData.ModelNumber, therapyData.FirmwareVersion, modemEncoreID });
                List<TherapySession> skipped = new List<TherapySession>();
                foreach (TherapySession session in therapyData.Sessions)
                {
                    // When skipping is requested, a session is dropped if the patient already has
                    // any session with the same Start, whatever device or interaction it came
                    // from. Re-reading a card with overlapping nights therefore stores only the
                    // nights with new start times.
                    if (skipStoredSessions && connection.ExecuteScalar<bool>(
                        "SELECT EXISTS (SELECT 1 FROM TherapySession WHERE PatientId = @patientId AND Start = @Start)", new { patientId, session.Start }))
                    {
                        skipped.Add(session);
                        continue;
                    }
                    connection.Execute(
                        "INSERT INTO TherapySession (InteractionId, PatientId, " + SessionColumns + @")
                         VALUES (@interactionId, @patientId, @Start, @UsageMinutes, @BlowerMinutes, @AveragePressure, @Pressure90, @AverageLeak, @ApneaCount, @HypopneaCount)",
                        new { interactionId, patientId, session.Start, session.UsageMinutes, session.BlowerMinutes, session.AveragePressure, session.Pressure90,
                              session.AverageLeak, session.ApneaCount, session.HypopneaCount });
                }
                // Waveforms attached to the download itself are always stored, but session
                // waveforms are stored only for the sessions that were inserted. Every waveform is
                // keyed to the interaction, not to a session.
                foreach (WaveformChannel waveform in therapyData.Waveforms.Concat(therapyData.Sessions.Except(skipped).SelectMany(s => s.Waveforms)))
                {
                    connection.Execute(
                        "INSERT INTO Waveform (InteractionId, Name, Start, IntervalSeconds, Samples) VALUES (@interactionId, @Name, @Start, @IntervalSeconds, @samples)",
                        new { interactionId, waveform.Name, waveform.Start, waveform.IntervalSeconds,
                              samples = string.Join(",", waveform.Values.Select(v => v.ToString(CultureInfo.InvariantCulture))) });
                }
                // Raw bytes are optional and are tagged with the interaction type as their
                // DataType.
                if (rawData != null)
                {
                    connection.Execute("INSERT INTO RawTherapyData (InteractionId, DataType, Data) VALUES (@interactionId, @interactionType, @rawData)",
                        new { interactionId, interactionType, rawData });
                }
                // The patient is queued for recalculation after every download, even one whose
                // sessions were all skipped.
                connection.Execute("INSERT INTO RecalculationQueue (PatientId, Priority, Created) VALUES (@patientId, 1, datetime('now'))", new { patientId });
                return interactionId;
            }
        }

        public int GetPatientIDByInteraction(int interactionId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Dapper maps a missing row to 0.
                return connection.ExecuteScalar<int>("SELECT PatientId FROM Interaction WHERE InteractionId = @interactionId", new { interactionId });
            }
        }

        public int InsertInvalidDownload(string kind, int patientId, string serialNumber, string modelNumber, byte[] data, IList<UDFParserErrorType> errors)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The company is taken from the patient row, so it is NULL when the patient id is
                // unknown.
                int id = connection.ExecuteScalar<int>(
                    @"INSERT INTO InvalidDownload (Kind, CompanyId, PatientId, SerialNumber, ModelNumber, Data, Created)
                      VALUES (@kind, (SELECT CompanyId FROM Patient WHERE PatientId = @patientId), @patientId, @serialNumber, @modelNumber, @data, datetime('now'))
                      RETURNING InvalidDownloadId",
                    new { kind, patientId, serialNumber, modelNumber, data });
                // Dapper runs the insert once for each element of the sequence; an empty error
                // list inserts nothing.
                connection.Execute("INSERT INTO InvalidDownloadError (InvalidDownloadId, IsFatal, Message) VALUES (@id, @IsFatal, @Message)",
                    errors.Select(e => new { id, e.IsFatal, e.Message }));
                return id;
            }
        }

        /// <summary>
        /// Builds the shared FROM, WHERE and ORDER BY tail. Kind is placed in the text as a quoted
        /// literal, while every other filter is a parameter that is ignored when NULL. For example,
        /// a null company, id 5 and no dates select only download 5 of that kind. Results come
        /// newest first, ties broken by id.
        /// </summary>
        private static string InvalidFilter(string kind)
        {
            return " FROM InvalidDownload d WHERE d.Kind = '" + kind + @"' AND (@companyId IS NULL OR d.CompanyId = @companyId) AND (@id IS NULL OR d.InvalidDownloadId = @id)
                     AND (@startDate IS NULL OR d.Created >= @startDate) AND (@endDate IS NULL OR d.Created <= @endDate) ORDER BY d.Created DESC, d.InvalidDownloadId DESC";
        }

        public IList<SmartCardDownloadStatistics> GetInvalidSmartCards(int? companyId, int? invalidSmartCardId, DateTime? startDate, DateTime? endDate)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // group_concat joins the error messages with "; ", giving NULL when a download has
                // no errors. The alias maps the row id onto InvalidSmartCardID.
                return connection.Query<SmartCardDownloadStatistics>(
                    @"SELECT d.InvalidDownloadId AS InvalidSmartCardID, d.PatientId, d.Data,
                             (SELECT group_concat(Message, '; ') FROM InvalidDownloadError e WHERE e.InvalidDownloadId = d.InvalidDownloadId) AS Errors" +
                    InvalidFilter("SmartCard"), new { companyId, id = invalidSmartCardId, startDate, endDate }).ToList();
            }
        }

        public IList<InvalidUDFDownload> GetInvalidUDFDownloads(int? companyId, int? invalidUDFDownloadId, DateTime? startDate, DateTime? endDate)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                List<InvalidUDFDownload> downloads = connection.Query<InvalidUDFDownload>(
                    "SELECT d.InvalidDownloadId AS InvalidUDFDownloadID, d.PatientId, d.SerialNumber, d.ModelNumber, d.Data" +
                    InvalidFilter("UDF"), new { companyId, id = invalidUDFDownloadId, startDate, endDate }).ToList();
                foreach (InvalidUDFDownload download in downloads)
                {
                    // One query per download. The download object itself is the parameter, so its
                    // InvalidUDFDownloadID binds by name, and ordering by rowid keeps the errors
                    // in insertion order.
                    download.ParserErrors = connection.Query<UDFParserErrorType>(
                        "SELECT IsFatal, Message FROM InvalidDownloadError WHERE InvalidDownloadId = @InvalidUDFDownloadID ORDER BY rowid", download).ToList();
                }
                return downloads;
            }
        }

        public PatientTherapyDeviceData GetTherapyData(int interactionId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Returns null for an unknown interaction. Only device identity and sessions are
                // filled here; GetWaveforms reads the samples.
                PatientTherapyDeviceData data = connection.QuerySingleOrDefault<PatientTherapyDeviceData>(
                    "SELECT SerialNumber, ModelNumber, FirmwareVersion FROM Interaction WHERE InteractionId = @interactionId", new { interactionId });
                if (data != null)
                {
                    data.Sessions = connection.Query<TherapySession>(
                        "SELECT " + SessionColumns + " FROM TherapySession WHERE InteractionId = @interactionId ORDER BY Start", new { interactionId }).ToList();
                }
                return data;
            }
        }

        public IList<WaveformChannel> GetWaveforms(int interactionId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Start is parsed from its stored text and labelled UTC without any shift. Samples
                // are split on commas and parsed with invariant culture, the reverse of the write
                // in InsertInteraction.
                return connection.Query("SELECT Name, Start, IntervalSeconds, Samples FROM Waveform WHERE InteractionId = @interactionId ORDER BY Start, WaveformId",
                        new { interactionId })
                    .Select(row => new WaveformChannel
                    {
                        Name = row.Name,
                        Start = DateTime.SpecifyKind(DateTime.Parse((string)row.Start, CultureInfo.InvariantCulture), DateTimeKind.Utc),
                        IntervalSeconds = (double)row.IntervalSeconds,
                        Values = ((string)row.Samples).Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()
                    }).ToList();
            }
        }

        public PatientTherapyDeviceDataRaw GetRawData(int interactionId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Null when the download kept no raw bytes.
                return connection.QuerySingleOrDefault<PatientTherapyDeviceDataRaw>(
                    "SELECT InteractionId, DataType, Data FROM RawTherapyData WHERE InteractionId = @interactionId", new { interactionId });
            }
        }

        public IList<InteractionsSearchResult> GetTherapyInteractions(int patientId, DateTime? startDate, DateTime? endDate)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Only the four listed download types are returned, each with its number of
                // sessions. Both date bounds are optional and inclusive.
                return connection.Query<InteractionsSearchResult>(
                    @"SELECT i.InteractionId, i.InteractionGuid, i.InteractionType, i.InteractionTime, i.SerialNumber,
                             (SELECT COUNT(*) FROM TherapySession s WHERE s.InteractionId = i.InteractionId) AS SessionCount
                      FROM Interaction i WHERE i.PatientId = @patientId AND i.InteractionType IN ('SmartCard', 'UDF', 'XML', 'EDI')
                        AND (@startDate IS NULL OR i.InteractionTime >= @startDate) AND (@endDate IS NULL OR i.InteractionTime <= @endDate)
                      ORDER BY i.InteractionTime DESC, i.InteractionId DESC",
                    new { patientId, startDate, endDate }).ToList();
            }
        }

        public void SetDeviceProperties(int patientId, string serialNumber, string modelNumber, string firmwareVersion, IDictionary<string, string> properties)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // One statement per property. INSERT OR REPLACE overwrites an earlier value only
                // when it conflicts on a unique key.
                connection.Execute(
                    @"INSERT OR REPLACE INTO DeviceProperty (PatientId, SerialNumber, ModelNumber, FirmwareVersion, Name, Value, Updated)
                      VALUES (@patientId, @serialNumber, @modelNumber, @firmwareVersion, @Key, @Value, datetime('now'))",
                    properties.Select(p => new { patientId, serialNumber, modelNumber, firmwareVersion, p.Key, p.Value }));
            }
        }

        public int InsertPerformanceCheck(DevicePerformanceCheckInteractionData data, string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The new id is written back onto the caller's object before the codes are
                // inserted, and the codes use it as their key.
                data.InteractionID = connection.ExecuteScalar<int>(
                    @"INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime, UserName, CreatedByPersonId)
                      VALUES (@guid, @PatientID, 'PerformanceCheck', @InteractionTime, @userName, @CreatedByPersonID) RETURNING InteractionId",
                    new { guid = Guid.NewGuid(), data.PatientID, data.InteractionTime, userName, data.CreatedByPersonID });
                connection.Execute("INSERT INTO PerformanceCheckCode (InteractionId, CodeNumber, Value, RawCode) VALUES (@id, @CodeNumber, @Value, @RawCode)",
                    data.PerformanceCodes.Select(c => new { id = data.InteractionID, c.CodeNumber, c.Value, c.RawCode }));
                return data.InteractionID;
            }
        }

        public DevicePerformanceCheckInteractionData GetPerformanceCheck(int interactionId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The type filter makes an interaction of any other type return null, as does a
                // patient id with no Patient row, because of the inner join. A NULL creator
                // becomes 0, and LastUpdateTime simply repeats InteractionTime.
                DevicePerformanceCheckInteractionData data = connection.QuerySingleOrDefault<DevicePerformanceCheckInteractionData>(
                    @"SELECT i.InteractionId AS InteractionID, i.PatientId AS PatientID, pa.CompanyId AS InteractionCompanyID, COALESCE(i.CreatedByPersonId, 0) AS CreatedByPersonID,
                             i.InteractionTime, i.InteractionTime AS LastUpdateTime
                      FROM Interaction i JOIN Patient pa ON pa.PatientId = i.PatientId WHERE i.InteractionId = @interactionId AND i.InteractionType = 'PerformanceCheck'",
                    new { interactionId });
                if (data != null)
                {
                    data.PerformanceCodes = connection.Query<PerformanceCheckCodeRaw>(
                        "SELECT CodeNumber, Value, RawCode FROM PerformanceCheckCode WHERE InteractionId = @interactionId ORDER BY CodeNumber", new { interactionId }).ToList();
                }
                return data;
            }
        }

        public IList<PatientTherapyDeviceData> GetPatientTherapyData(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                List<PatientTherapyDeviceData> devices = new List<PatientTherapyDeviceData>();
                // Groups the patient's downloads by serial number; NULL serials fold into '' and
                // form one group.
                foreach (string serialNumber in connection.Query<string>("SELECT DISTINCT COALESCE(SerialNumber, '') FROM Interaction WHERE PatientId = @patientId", new { patientId }))
                {
                    // Used both as the session subquery and, on its own, to list the interactions
                    // whose waveforms are loaded.
                    const string Interactions = "SELECT InteractionId FROM Interaction WHERE PatientId = @patientId AND COALESCE(SerialNumber, '') = @serialNumber";
                    PatientTherapyDeviceData data = new PatientTherapyDeviceData
                    {
                        SerialNumber = serialNumber,
                        Sessions = connection.Query<TherapySession>("SELECT " + SessionColumns + " FROM TherapySession WHERE InteractionId IN (" + Interactions + ") ORDER BY Start",
                            new { patientId, serialNumber }).ToList()
                    };
                    foreach (int interactionId in connection.Query<int>(Interactions, new { patientId, serialNumber }))
                    {
                        // Each GetWaveforms call opens its own connection.
                        data.Waveforms.AddRange(GetWaveforms(interactionId));
                    }
                    devices.Add(data);
                }
                return devices;
            }
        }

        public void ReplaceSummaries(int patientId, IList<SummarizedTherapyDay> days)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Deleting first makes the list the complete new set: an empty list leaves the
                // patient with no summaries. The Calculated stamp is what
                // DeleteSummariesCalculatedBefore compares against.
                connection.Execute("DELETE FROM SummarizedTherapyDay WHERE PatientId = @patientId", new { patientId });
                connection.Execute(
                    @"INSERT INTO SummarizedTherapyDay (PatientId, Date, UsageHours, BlowerHours, AveragePressure, Pressure90, AverageLeak, AHI, SessionCount,
                             HasWaveform, HasOximetry, SerialNumber, Calculated)
                      VALUES (@patientId, @Date, @UsageHours, @BlowerHours, @AveragePressure, @Pressure90, @AverageLeak, @AHI, @SessionCount,
                             @HasWaveform, @HasOximetry, @SerialNumber, datetime('now'))",
                    days.Select(d => new { patientId, d.Date, d.UsageHours, d.BlowerHours, d.AveragePressure, d.Pressure90, d.AverageLeak, d.AHI, d.SessionCount,
                                           d.HasWaveform, d.HasOximetry, d.SerialNumber }));
            }
        }

        public List<SummarizedTherapyDay> GetSummaries(int patientId, DateTime? start, DateTime? end)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Both bounds are cut to midnight, so an end value later in a day still keeps that
                // day's row, whose Date is the day itself.
                return connection.Query<SummarizedTherapyDay>(
                    @"SELECT Date, UsageHours, BlowerHours, AveragePressure, Pressure90, AverageLeak, AHI, SessionCount, HasWaveform, HasOximetry, SerialNumber
                      FROM SummarizedTherapyDay WHERE PatientId = @patientId AND (@start IS NULL OR Date >= @start) AND (@end IS NULL OR Date <= @end) ORDER BY Date",
                    new { patientId, start = start.HasValue ? start.Value.Date : (DateTime?)null, end = end.HasValue ? end.Value.Date : (DateTime?)null }).ToList();
            }
        }

        public IList<int> DeleteSummariesCalculatedBefore(DateTime time)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The patient ids are read before the delete so the caller learns whose summaries
                // were removed.
                List<int> patients = connection.Query<int>("SELECT DISTINCT PatientId FROM SummarizedTherapyDay WHERE Calculated < @time", new { time }).ToList();
                connection.Execute("DELETE FROM SummarizedTherapyDay WHERE Calculated < @time", new { time });
                return patients;
            }
        }

        public void InsertPhoneInData(PhoneInComplianceInteractionData data, string userName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The new id is set on data before the next insert, which binds data directly and
                // reads InteractionID from it.
                data.InteractionID = connection.ExecuteScalar<int>(
                    @"INSERT INTO Interaction (InteractionGuid, PatientId, InteractionType, InteractionTime, UserName, TransportType)
                      VALUES (@guid, @PatientID, 'PhoneIn', @InteractionTime, @userName, @phoneIn) RETURNING InteractionId",
                    new { guid = Guid.NewGuid(), data.PatientID, data.InteractionTime, userName, phoneIn = (int)TransportTypes.PhoneIn });
                connection.Execute(
                    @"INSERT INTO PhoneInCompliance (InteractionId, TherapyStartDate, DaysInPeriod, DaysUsed, DaysOver4Hours, Checksum)
                      VALUES (@InteractionID, @TherapyStartDate, @DaysInPeriod, @DaysUsed, @DaysOver4Hours, @Checksum)", data);
            }
        }

        public void InsertComplianceVICData(ComplianceVICInteractionData data)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Adds no Interaction row, so InteractionID must already refer to one. Daily
                // minutes are stored as comma-joined text.
                connection.Execute(
                    "INSERT INTO ComplianceVIC (InteractionId, StartDateFromDevice, DailyUsageMinutes, Checkcode) VALUES (@InteractionID, @StartDateFromDevice, @minutes, @Checkcode)",
                    new { data.InteractionID, data.StartDateFromDevice, minutes = string.Join(",", data.DailyUsageMinutes), data.Checkcode });
            }
        }

        public uint GetLatestSessionId(Guid patientGuid, string serialNumber)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Takes the highest SessionId among the patient's sessions from interactions
                // carrying this serial, or 0 when there are none. The cast from long to uint keeps
                // the low 32 bits in the default unchecked context.
                return (uint)connection.ExecuteScalar<long>(
                    @"SELECT COALESCE(MAX(s.SessionId), 0) FROM TherapySession s JOIN Interaction i ON i.InteractionId = s.InteractionId
                      JOIN Patient pa ON pa.PatientId = s.PatientId WHERE pa.PatientGuid = @patientGuid AND i.SerialNumber = @serialNumber",
                    new { patientGuid, serialNumber });
            }
        }

        public DateTime? GetComplianceDate(int patientId, bool last)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The flag only picks MAX or MIN. Days with zero usage are ignored, and null is
                // returned when no day qualifies.
                return connection.ExecuteScalar<DateTime?>("SELECT " + (last ? "MAX" : "MIN") + "(Date) FROM SummarizedTherapyDay WHERE PatientId = @patientId AND UsageHours > 0",
                    new { patientId });
            }
        }

        public PhoneInComplianceInteractionData GetLatestPhoneInData(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Newest phone-in first, ties broken by the higher interaction id; null when the
                // patient has none.
                return connection.QueryFirstOrDefault<PhoneInComplianceInteractionData>(
                    @"SELECT i.InteractionId AS InteractionID, i.PatientId AS PatientID, i.InteractionTime, p.TherapyStartDate, p.DaysInPeriod, p.DaysUsed,
                             p.DaysOver4Hours, p.Checksum
                      FROM PhoneInCompliance p JOIN Interaction i ON i.InteractionId = p.InteractionId
                      WHERE i.PatientId = @patientId ORDER BY i.InteractionTime DESC, i.InteractionId DESC", new { patientId });
            }
        }

        public ComplianceVICInteractionData GetLatestComplianceVICData(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                var row = connection.QueryFirstOrDefault(
                    @"SELECT i.InteractionId, i.InteractionTime, v.StartDateFromDevice, v.DailyUsageMinutes, v.Checkcode
                      FROM ComplianceVIC v JOIN Interaction i ON i.InteractionId = v.InteractionId
                      WHERE i.PatientId = @patientId ORDER BY i.InteractionTime DESC, i.InteractionId DESC", new { patientId });
                // Dates come back as text and are parsed with Kind Unspecified. Empty entries are
                // dropped, so an empty minutes string gives an empty array.
                return row == null ? null : new ComplianceVICInteractionData
                {
                    InteractionID = (int)row.InteractionId,
                    PatientID = patientId,
                    InteractionTime = DateTime.Parse((string)row.InteractionTime, CultureInfo.InvariantCulture),
                    StartDateFromDevice = DateTime.Parse((string)row.StartDateFromDevice, CultureInfo.InvariantCulture),
                    DailyUsageMinutes = ((string)row.DailyUsageMinutes).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray(),
                    Checkcode = (int)row.Checkcode
                };
            }
        }

        public IList<DateTime> GetExcludedDays(int patientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<DateTime>("SELECT Day FROM ExcludedDay WHERE PatientId = @patientId ORDER BY Day", new { patientId }).ToList();
            }
        }

        public void SetDaysExcluded(int patientId, IEnumerable<DateTime> days, bool excluded)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // One statement per day with the time of day removed. INSERT OR IGNORE skips a day
                // whose insert would violate a unique constraint, and deleting a day that is
                // absent changes nothing.
                connection.Execute(excluded ? "INSERT OR IGNORE INTO ExcludedDay (PatientId, Day) VALUES (@patientId, @day)"
                                            : "DELETE FROM ExcludedDay WHERE PatientId = @patientId AND Day = @day",
                    days.Select(d => new { patientId, day = d.Date }));
            }
        }

        public IList<Encore.BL.TherapyData.TherapyData> GetTherapyDataInteractions(int patientId, bool complianceDownloads)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The LEFT JOIN with grouping returns interactions that have sessions, plus
                // PhoneIn and PVIC interactions when requested; those have no sessions, so their
                // FirstSession and LastSession are null.
                return connection.Query<Encore.BL.TherapyData.TherapyData>(
                    @"SELECT i.InteractionId AS InteractionID, i.InteractionType, i.InteractionTime, i.SerialNumber, i.ModelNumber,
                             MIN(s.Start) AS FirstSession, MAX(s.Start) AS LastSession
                      FROM Interaction i LEFT JOIN TherapySession s ON s.InteractionId = i.InteractionId
                      WHERE i.PatientId = @patientId AND (s.SessionId IS NOT NULL OR (@complianceDownloads AND i.InteractionType IN ('PhoneIn', 'PVIC')))
                      GROUP BY i.InteractionId ORDER BY i.InteractionTime DESC, i.InteractionId DESC",
                    new { patientId, complianceDownloads }).ToList();
            }
        }

        public void ReassignInteraction(int interactionId, int fromPatientId, int toPatientId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The interaction moves only if it still belongs to fromPatientId. Only then are
                // its sessions moved, so their PatientId copy stays in line with the interaction.
                if (connection.Execute("UPDATE Interaction SET PatientId = @toPatientId WHERE InteractionId = @interactionId AND PatientId = @fromPatientId",
                        new { interactionId, fromPatientId, toPatientId }) > 0)
                {
                    connection.Execute("UPDATE TherapySession SET PatientId = @toPatientId WHERE InteractionId = @interactionId", new { interactionId, toPatientId });
                }
            }
        }
    }
}
