/*
 * Turns parsed device downloads into stored interactions and reads stored downloads, waveforms,
 * summaries and performance checks back. Smart Card, XML and UDF intakes all pass through
 * InsertParsed. There a fatal parse error keeps the raw bytes as an invalid download when asked
 * to; otherwise the parse is converted and stored, and non-fatal errors downgrade the status to
 * SuccessWithWarnings. Already converted downloads from other sources go through
 * InsertTherapyDeviceData, which also checks the company and whether the device changed. Data
 * access and the user name are resolved on every use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Encore.BL.Summarization;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DI;
using Encore.MediaController.Common;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Stores downloads of patients' devices and reads them back. A download that does not parse is kept as an
    /// invalid Smart Card or UDF download with its errors; one that does becomes an interaction with its sessions.
    /// </summary>
    public static class DataStore
    {
        #region Fields

        /// <summary>
        /// Resolved from the DI container on every access, not cached.
        /// </summary>
        private static ITherapyDataAccess TherapyData
        {
            get { return (ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess"); }
        }

        private static string UserName
        {
            get
            {
                // With no current identity the interaction is stored with a null user name instead
                // of failing.
                var identity = SecurityFactory.GetSecurityBaseInstance().CurrentIdentity;
                return identity != null ? identity.Name : null;
            }
        }

        #endregion

        #region Storing downloads

        public static int GetCompanyIDWithPatientId(int patientId)
        {
            return ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientCompanyId(patientId);
        }

        public static DeviceDataUploadStatus InsertSmartCardData(byte[] data, int patientID, out int interactionID)
        {
            // A local is needed because an out parameter cannot be passed by ref before it is
            // assigned; the value is copied out afterwards.
            int storedId = 0;
            DeviceDataUploadStatus status = InsertParsed(TherapyDataParsing.ParseSmartCardData(data), "SmartCard", patientID, TransportTypes.SmartCard,
                data, null, null, true, ref storedId);
            interactionID = storedId;
            return status;
        }

        public static DeviceDataUploadStatus InsertXMLTherapyDeviceData(XmlDocument download, int patientID, out int interactionID)
        {
            int storedId = 0;
            // The stored raw data is the document's outer XML encoded as UTF-8.
            DeviceDataUploadStatus status = InsertParsed(TherapyDataParsing.ParseComplianceXML(download), "XML", patientID, TransportTypes.Internet,
                Encoding.UTF8.GetBytes(download.OuterXml), null, null, true, ref storedId);
            interactionID = storedId;
            return status;
        }

        /// <summary>Stores a UDF device log; the device named by the caller overrides the one the log names.</summary>
        public static DeviceDataUploadStatus InsertUDFDeviceLog(TransportTypes transportType, int patientId, string serialNumber, string modelNumber,
            string deviceFirmwareVersion, byte[] logData, bool storeErrorDataAndDeviceDiagnostics, ref int storedLogInteractionID, string modemEncoreID)
        {
            // The device array is in the order serial, model, firmware. A null entry keeps the
            // value the log itself gave.
            return InsertParsed(TherapyDataParsing.ParseUDFDeviceLog(logData), "UDF", patientId, transportType, logData, modemEncoreID,
                new[] { serialNumber, modelNumber, deviceFirmwareVersion }, storeErrorDataAndDeviceDiagnostics, ref storedLogInteractionID);
        }

        /// <summary>
        /// Keeps a download whose parsing failed fatally (when asked to keep error data), else stores it; non-fatal
        /// parser errors make the status SuccessWithWarnings.
        /// </summary>
        private static DeviceDataUploadStatus InsertParsed(IDeviceDataFormat parsed, string kind, int patientId, TransportTypes transportType, byte[] raw,
            string modemEncoreID, string[] device, bool storeErrorData, ref int interactionId)
        {
            // Parsing and validation are separate steps: the parser's output is validated here,
            // and only fatal results stop the store.
            ValidationResults results = TherapyDataValidation.ValidateIDeviceDataFormat(parsed);
            if (TherapyDataValidation.HasFatalParsingErrors(results))
            {
                if (storeErrorData)
                {
                    // Any kind other than "UDF", XML included, is kept as a Smart Card invalid
                    // download. Serial and model come from the caller's device values when given,
                    // else from the parse. Each error is marked fatal by its key.
                    TherapyData.InsertInvalidDownload(kind == "UDF" ? "UDF" : "SmartCard", patientId, device != null ? device[0] : parsed.SerialNumber,
                        device != null ? device[1] : parsed.ModelNumber, raw, results.Select(r => new UDFParserErrorType { IsFatal = r.Key == TherapyDataValidation.FatalParseError, Message = r.Message }).ToList());
                }
                // Even when the invalid download was kept, no interaction exists, so the id
                // returned is 0.
                interactionId = 0;
                return DeviceDataUploadStatus.InvalidData;
            }
            DownloadInfo download = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(parsed);
            if (device != null)
            {
                // The ?? keeps the parsed serial when the caller passed null; the same holds for
                // model and firmware.
                download.TherapyData.SerialNumber = device[0] ?? download.TherapyData.SerialNumber;
                download.TherapyData.ModelNumber = device[1] ?? download.TherapyData.ModelNumber;
                download.TherapyData.FirmwareVersion = device[2] ?? download.TherapyData.FirmwareVersion;
            }
            interactionId = TherapyData.InsertInteraction(patientId, kind, transportType, download.TherapyData, raw, modemEncoreID, UserName, false);
            // Reaching this line means no error was fatal, so any remaining result is a warning.
            return results.IsValid ? DeviceDataUploadStatus.Success : DeviceDataUploadStatus.SuccessWithWarnings;
        }

        /// <summary>
        /// Stores a converted download when its sessions are plausible; when it is not new data, sessions already
        /// stored are left out. A download from another device than the patient's last one sets setDeviceReset.
        /// </summary>
        public static bool InsertTherapyDeviceData(int companyID, DownloadInfo dl, bool newDataInsert, bool storeErrorDataAndDeviceDiagnostics,
            byte[] rawTherapyData, StoredTherapyDataTypes dataType, ref bool setDeviceReset)
        {
            // A patient outside the given company or an implausible download returns false before
            // anything is stored or setDeviceReset is touched.
            if (GetCompanyIDWithPatientId(dl.PatientID) != companyID || !TherapyDataValidation.ValidateTherapyDeviceData(dl.TherapyData).IsValid)
            {
                return false;
            }
            string lastSerial = ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetLastDeviceSNByPatient(dl.PatientID);
            // A patient with no earlier device (null serial) never triggers a reset; any other
            // serial differing from the last one does.
            setDeviceReset = lastSerial != null && lastSerial != dl.TherapyData.SerialNumber;
            // The data type's name becomes the interaction kind, for example "EDI".
            TherapyData.InsertInteraction(dl.PatientID, dataType.ToString(), dl.TransportType, dl.TherapyData, rawTherapyData, dl.ModemEncoreID, UserName, !newDataInsert);
            return true;
        }

        /// <summary>Stores a download an EDI client sent, leaving out sessions already stored; SQLite does not time out.</summary>
        public static bool InsertEDITherapyDeviceData(int companyID, DownloadInfo dl, out bool insertTimeOut)
        {
            // The timeout flag is always false here; the EDI path stores no raw bytes and no error
            // data, and the reset flag is discarded.
            insertTimeOut = false;
            bool deviceReset = false;
            return InsertTherapyDeviceData(companyID, dl, false, false, null, StoredTherapyDataTypes.EDI, ref deviceReset);
        }

        public static bool InsertDeviceProperties(IDictionary<DevicePropertyNames, string> deviceState, int patientId, string deviceSN, string modelNumber, string deviceFirmwareVersion)
        {
            // Enum keys become their names as strings, so both overloads hand the data layer the
            // same string-keyed form.
            TherapyData.SetDeviceProperties(patientId, deviceSN, modelNumber, deviceFirmwareVersion, deviceState.ToDictionary(p => p.Key.ToString(), p => p.Value));
            return true;
        }

        public static bool InsertDeviceProperties(IDictionary<MCDevicePropertyNames, string> deviceState, int patientId, string deviceSN, string modelNumber, string deviceFirmwareVersion)
        {
            // Same conversion as the overload above, for media-controller property names.
            TherapyData.SetDeviceProperties(patientId, deviceSN, modelNumber, deviceFirmwareVersion, deviceState.ToDictionary(p => p.Key.ToString(), p => p.Value));
            return true;
        }

        #endregion

        #region Reading downloads

        public static IList<SmartCardDownloadStatistics> GetInvalidSmartCardsByCompany(int? companyID, DateTime? startDate, DateTime? endDate)
        {
            // Null arguments act as open filters; the id filter is left null to get all matches.
            return TherapyData.GetInvalidSmartCards(companyID, null, startDate, endDate);
        }

        public static SmartCardDownloadStatistics GetInvalidSmartCardsByID(int invalidSmartCardID)
        {
            // SingleOrDefault gives null when no row matches and throws if more than one does.
            return TherapyData.GetInvalidSmartCards(null, invalidSmartCardID, null, null).SingleOrDefault();
        }

        public static IList<InvalidUDFDownload> GetInvalidUDFDownloadsByCompany(int? companyID, DateTime? startDate, DateTime? endDate)
        {
            return TherapyData.GetInvalidUDFDownloads(companyID, null, startDate, endDate);
        }

        public static InvalidUDFDownload GetInvalidUDFDownloadByID(int invalidUDFDownloadID)
        {
            return TherapyData.GetInvalidUDFDownloads(null, invalidUDFDownloadID, null, null).SingleOrDefault();
        }

        public static IList<UDFParserErrorType> GetInvalidUDFDownloadErrorsByID(int invalidUDFDownloadID)
        {
            InvalidUDFDownload download = GetInvalidUDFDownloadByID(invalidUDFDownloadID);
            // An unknown id gives an empty list rather than null.
            return download != null ? download.ParserErrors : new List<UDFParserErrorType>();
        }

        public static IList<InteractionsSearchResult> GetTherapyDataInteractionsByPatient(int patientID, DateTime? startDate, DateTime? endDate)
        {
            return TherapyData.GetTherapyInteractions(patientID, startDate, endDate);
        }

        /// <summary>The device and sessions of an interaction, without waveforms; false when there is none.</summary>
        public static bool GetPTDForInteractionID(int interactionID, out PatientTherapyDeviceData ptd)
        {
            ptd = TherapyData.GetTherapyData(interactionID);
            return ptd != null;
        }

        /// <summary>The therapy days of an interaction's sessions, by the patient's start-of-day hour and time zone.</summary>
        public static bool GetPSTDForInteractionID(int patientID, int interactionID, out PatientSummarizedTherapyData pstd)
        {
            pstd = null;
            PatientTherapyDeviceData ptd;
            // An interaction belonging to another patient is treated like a missing one: false,
            // with pstd null.
            if (TherapyData.GetPatientIDByInteraction(interactionID) != patientID || !GetPTDForInteractionID(interactionID, out ptd))
            {
                return false;
            }
            // Waveforms are attached before summarizing so the sessions carry them into the days.
            FindWaveformsForInteractionAndAttachToPTD(interactionID, ptd);
            int startOfDayHour = GetStartOfDayHour(patientID);
            // The time zone here is the patient's own demographic offset, passed to the summarizer
            // together with the start-of-day hour.
            double timeZone = ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientDemographics(patientID).TimeZoneOffset;
            pstd = new PatientSummarizedTherapyData
            {
                Days = TherapyDataSummarizer.Summarize(ptd.Sessions, startOfDayHour, timeZone, ptd.SerialNumber)
            };
            return true;
        }

        internal static int GetStartOfDayHour(int patientID)
        {
            // Single throws unless the settings query returns exactly one value for the patient.
            return Facades.AppConfigFacade.Factory().GetEntitySettings(new[] { EntitySettingDefinitions.PatientStartOfDayHour },
                EntityHierarchyLevel.Patient, patientID).Single().GetValue<int>();
        }

        public static bool GetRawTherapyDataForInteractionID(int interactionID, out PatientTherapyDeviceDataRaw rawTherapyData)
        {
            rawTherapyData = TherapyData.GetRawData(interactionID);
            return rawTherapyData != null;
        }

        /// <summary>Reads the interaction's waveforms and places them in the sessions of the PTD.</summary>
        public static void FindWaveformsForInteractionAndAttachToPTD(int interactionID, PatientTherapyDeviceData ptd)
        {
            ptd.Waveforms.AddRange(TherapyData.GetWaveforms(interactionID));
            // Waveforms must be added to the PTD before integration, because integration places
            // whatever the PTD holds into its sessions.
            TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);
        }

        public static uint GetLatestPatientAppSessionIdBySerial(Guid patientGuid, string deviceSerialNumber)
        {
            return TherapyData.GetLatestSessionId(patientGuid, deviceSerialNumber);
        }

        #endregion

        #region Performance checks

        /// <summary>Reads the codes a user typed in; the ones whose form or checksum is wrong are listed apart.</summary>
        public static DevicePerformanceCheckParseResults ParseAndPopulatePerformanceCheckCodes(List<string> obfuscatedCodes)
        {
            DevicePerformanceCheckParseResults results = new DevicePerformanceCheckParseResults();
            foreach (string code in obfuscatedCodes)
            {
                // A null parse marks a code as invalid. Both lists keep the order of the input.
                PerformanceCheckCodeRaw raw = TherapyParser.ParsePerformanceCheckCode(code);
                if (raw == null)
                {
                    results.InvalidCodes.Add(code);
                }
                else
                {
                    results.Codes.Add(raw);
                }
            }
            return results;
        }

        /// <summary>The result of a code: a check passes when its value is at most 50 (80 on second-generation devices).</summary>
        public static PerformanceCheckBase ParsePerformanceCheckRaw(PerformanceCheckCodeRaw rawCode, PerformanceCheckVersion version)
        {
            return new PerformanceCheckBase
            {
                CodeNumber = rawCode.CodeNumber,
                Value = rawCode.Value,
                Passed = rawCode.Value <= (version == PerformanceCheckVersion.Version2 ? 80 : 50)
            };
        }

        public static DevicePerformanceCheckInteractionData PopulatePerformanceCheckInteractionFromRaw(List<PerformanceCheckCodeRaw> rawCodes, int patientId,
            int companyId, DalTransportTypes? downloadSource)
        {
            DevicePerformanceCheckInteractionData data = new DevicePerformanceCheckInteractionData
            {
                PatientID = patientId,
                InteractionCompanyID = companyId,
                InteractionTime = DateTime.UtcNow,
                LastUpdateTime = DateTime.UtcNow
            };
            // The raw codes are added as they stand; no pass or fail values are worked out here.
            data.PerformanceCodes.AddRange(rawCodes);
            return data;
        }

        public static bool InsertPerformanceCheckData(DevicePerformanceCheckInteractionData data, string username)
        {
            // The insert returns the new id, so any positive id counts as stored.
            return TherapyData.InsertPerformanceCheck(data, username) > 0;
        }

        public static DevicePerformanceCheckInteractionData GetDevicePerformanceCheckByInteractionID(int interactionId)
        {
            return TherapyData.GetPerformanceCheck(interactionId);
        }

        #endregion
    }
}
