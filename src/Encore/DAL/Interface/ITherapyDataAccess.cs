using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of stored therapy data: interactions with their sessions, waveforms and raw bytes,
    /// downloads that could not be read, device properties and performance checks.
    /// </summary>
    public interface ITherapyDataAccess
    {
        /// <summary>
        /// Stores a download of a patient as an interaction with its sessions, waveforms and raw bytes, and queues
        /// the patient's summaries for recalculation; sessions already stored for the patient are left out when asked.
        /// Returns the interaction's id.
        /// </summary>
        int InsertInteraction(int patientId, string interactionType, TransportTypes transportType, PatientTherapyDeviceData therapyData,
            byte[] rawData, string modemEncoreID, string userName, bool skipStoredSessions);

        /// <summary>The patient of an interaction; 0 when there is none.</summary>
        int GetPatientIDByInteraction(int interactionId);

        /// <summary>Keeps a download that could not be read (kind SmartCard or UDF) with its errors; returns its id.</summary>
        int InsertInvalidDownload(string kind, int patientId, string serialNumber, string modelNumber, byte[] data, IList<UDFParserErrorType> errors);

        /// <summary>
        /// Company, id and both dates are each nullable filters. InsertInvalidDownload takes the
        /// kind SmartCard.
        /// </summary>
        IList<SmartCardDownloadStatistics> GetInvalidSmartCards(int? companyId, int? invalidSmartCardId, DateTime? startDate, DateTime? endDate);

        /// <summary>
        /// Company, id and both dates are each nullable filters. InsertInvalidDownload takes the
        /// kind UDF.
        /// </summary>
        IList<InvalidUDFDownload> GetInvalidUDFDownloads(int? companyId, int? invalidUDFDownloadId, DateTime? startDate, DateTime? endDate);

        /// <summary>The device and sessions (without waveforms) of an interaction; null when there is none.</summary>
        PatientTherapyDeviceData GetTherapyData(int interactionId);

        /// <summary>
        /// Waveforms come separately because GetTherapyData returns the sessions without them.
        /// </summary>
        IList<WaveformChannel> GetWaveforms(int interactionId);

        /// <summary>The raw bytes of an interaction; null when none are stored.</summary>
        PatientTherapyDeviceDataRaw GetRawData(int interactionId);

        /// <summary>The patient's therapy-data interactions in the range (null: open), newest first.</summary>
        IList<InteractionsSearchResult> GetTherapyInteractions(int patientId, DateTime? startDate, DateTime? endDate);

        /// <summary>
        /// Keyed by patient and serial number; the properties are name-value strings, with model
        /// and firmware passed beside them.
        /// </summary>
        void SetDeviceProperties(int patientId, string serialNumber, string modelNumber, string firmwareVersion, IDictionary<string, string> properties);

        /// <summary>Stores the performance-check codes as an interaction of the patient; returns its id.</summary>
        int InsertPerformanceCheck(DevicePerformanceCheckInteractionData data, string userName);

        /// <summary>The performance-check interaction with its codes; null when there is none.</summary>
        DevicePerformanceCheckInteractionData GetPerformanceCheck(int interactionId);

        /// <summary>All the patient's sessions and waveforms, the waveforms not yet placed in sessions; the serial of the last download.</summary>
        IList<PatientTherapyDeviceData> GetPatientTherapyData(int patientId);

        /// <summary>Replaces the patient's stored therapy days.</summary>
        void ReplaceSummaries(int patientId, IList<SummarizedTherapyDay> days);

        /// <summary>The patient's stored therapy days in the range (null: open), in date order.</summary>
        List<SummarizedTherapyDay> GetSummaries(int patientId, DateTime? start, DateTime? end);

        /// <summary>Deletes the therapy days calculated before the time; returns the patients they were of.</summary>
        IList<int> DeleteSummariesCalculatedBefore(DateTime time);

        /// <summary>
        /// Unlike InsertPerformanceCheck, this returns no id. GetLatestPhoneInData reads the
        /// phone-ins back by patient.
        /// </summary>
        void InsertPhoneInData(PhoneInComplianceInteractionData data, string userName);

        /// <summary>Stores the PVIC figures of the interaction that holds their synthesized sessions.</summary>
        void InsertComplianceVICData(ComplianceVICInteractionData data);

        /// <summary>The id of the patient's last stored session of the device; 0 when there is none.</summary>
        uint GetLatestSessionId(Guid patientGuid, string serialNumber);

        /// <summary>The first (or last) of the patient's therapy days with usage; null when there is none.</summary>
        DateTime? GetComplianceDate(int patientId, bool last);

        /// <summary>The patient's latest phone-in; null when there is none.</summary>
        PhoneInComplianceInteractionData GetLatestPhoneInData(int patientId);

        /// <summary>The patient's latest VIC data; null when there is none.</summary>
        ComplianceVICInteractionData GetLatestComplianceVICData(int patientId);

        /// <summary>The days the patient's therapy data is excluded from compliance.</summary>
        IList<DateTime> GetExcludedDays(int patientId);

        /// <summary>
        /// One flag applies to all the days given. GetExcludedDays lists the days left out of
        /// compliance.
        /// </summary>
        void SetDaysExcluded(int patientId, IEnumerable<DateTime> days, bool excluded);

        /// <summary>The patient's device downloads with their first and last session, latest first; with phone-ins and VIC data for compliance downloads.</summary>
        IList<Encore.BL.TherapyData.TherapyData> GetTherapyDataInteractions(int patientId, bool complianceDownloads);

        /// <summary>Moves an interaction of one patient, with its sessions, to another.</summary>
        void ReassignInteraction(int interactionId, int fromPatientId, int toPatientId);
    }
}
