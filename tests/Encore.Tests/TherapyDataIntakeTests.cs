/*
 * Covers therapy downloads from intake to storage. Smart card, device log and XML downloads are
 * parsed into IDeviceDataFormat, validated and converted into DownloadInfo. They are then stored,
 * read back as session, summarized or raw data, or kept apart as invalid downloads with their
 * errors. Other tests cover inserting converted data and device properties, encoding set-config
 * packets with their response check, and parsing, validating and storing performance check codes.
 * Downloads come from DatabaseFixture.TherapyDownload, which takes a serial number, a first night,
 * a session count and usage minutes per session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.Tests
{
    [Collection("Database")]
    public class TherapyDataIntakeTests
    {
        /// <summary>
        /// A fixed first night, so session dates and day lists can be compared exactly.
        /// </summary>
        private static readonly DateTime Night = new DateTime(2026, 11, 2);

        [Fact]
        public void DownloadsAreParsedCheckedAndConverted()
        {
            IDeviceDataFormat parsed = TherapyDataParsingFacade.ParseSmartCardData(DatabaseFixture.TherapyDownload("SN1", Night, 2, 400));
            Assert.Equal(new[] { "SN1", "REMstarAuto", "2.1" }, new[] { parsed.SerialNumber, parsed.ModelNumber, parsed.FirmwareVersion });
            Assert.Equal(2, parsed.Sessions.Count);
            Assert.True(TherapyDataParsingFacade.ValidateIDeviceDataFormat(parsed).IsValid);

            DownloadInfo download = TherapyDataParsingFacade.ConvertIDeviceDataFormatToTherapyDeviceData(parsed);
            // After conversion, each session's waveforms sit on that session, leaving the
            // top-level Waveforms list empty.
            Assert.Equal("Flow", download.TherapyData.Sessions[0].Waveforms.Single().Name);
            Assert.Empty(download.TherapyData.Waveforms);
            // A top-level SpO2 channel starting at 23:00 on the day after Night is expected to be
            // attached to the second session when integrated.
            download.TherapyData.Waveforms.Add(new WaveformChannel { Name = "SpO2", Start = Night.AddDays(1).AddHours(23), IntervalSeconds = 1, Values = new[] { 95.0 } });
            TherapyDataParsingFacade.IntegrateWaveformDataIntoPTDSessions(download.TherapyData);
            Assert.Equal("SpO2", download.TherapyData.Sessions[1].Waveforms.Single().Name);
            // 2000 minutes is more than the 1440 in a day, and validation is expected to return
            // exactly one SessionOutOfRange result for it.
            download.TherapyData.Sessions[0].UsageMinutes = 2000;
            Assert.Equal("SessionOutOfRange", TherapyDataParsingFacade.ValidateTherapyDeviceData(download.TherapyData).Single().Key);

            // A valid header with an unreadable session date may give errors, but none of them are
            // fatal.
            IDeviceDataFormat broken = TherapyDataParsingFacade.ParseUDFDeviceLog(Encoding.UTF8.GetBytes("ENCORE-THERAPY 1\nDEVICE SN2 REMstarAuto 2.1\nSESSION yesterday\n"));
            Assert.False(TherapyDataParsingFacade.HasFatalParsingErrors(TherapyDataParsingFacade.ValidateIDeviceDataFormat(broken)));
            // Two bytes with no header are expected to be a fatal parsing error.
            Assert.True(TherapyDataParsingFacade.HasFatalParsingErrors(TherapyDataParsingFacade.ValidateIDeviceDataFormat(TherapyDataParsingFacade.ParseUDFDeviceLog(new byte[] { 1, 2 }))));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<TherapyData serial='SN3' model='REMstarPro' firmware='1.0'><Session start='2026-11-02T22:00' usage='300' blower='310' pressure='8' p90='9' leak='20' apneas='3' hypopneas='2'/></TherapyData>");
            // The XML usage attribute becomes the session's UsageMinutes.
            Assert.Equal(300, TherapyDataParsingFacade.ParseXMLDownloadData(xml).Sessions.Single().UsageMinutes);
        }

        [Fact]
        public void DownloadsAreStoredReadBackOrKeptAsInvalid()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            int smartCard;
            // A successful insert returns the new interaction ID through the out parameter and
            // adds one row for this patient to the recalculation queue.
            Assert.Equal(DeviceDataUploadStatus.Success, TherapyDataParsingFacade.InsertSmartCardData(DatabaseFixture.TherapyDownload("SN10", Night, 3, 420), patientId, out smartCard));
            Assert.Equal(1, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM RecalculationQueue WHERE PatientId = @patientId", new { patientId }));
            int udf = 0;
            // The serial, model and firmware passed in are the ones stored: the summarized days
            // later report SN11, not the serial written inside the payload.
            Assert.Equal(DeviceDataUploadStatus.Success, TherapyDataParsingFacade.InsertUDFDeviceLog(TransportTypes.Modem, patientId, "SN11", "BiPAPAuto", "3.0",
                DatabaseFixture.TherapyDownload("ignored", Night.AddDays(5), 1, 300), ref udf, "MODEM-7"));
            Assert.Equal("MODEM-7", DatabaseFixture.Sql<string>("SELECT ModemEncoreID FROM Interaction WHERE InteractionId = @udf", new { udf }));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<TherapyData serial='SN10' model='REMstarAuto' firmware='2.1'><Session start='2026-11-10T22:00' usage='200' blower='210' pressure='8' p90='9' leak='20' apneas='1' hypopneas='1'/></TherapyData>");
            int xmlId;
            Assert.Equal(DeviceDataUploadStatus.Success, TherapyDataParsingFacade.InsertXMLDownloadData(xml, patientId, out xmlId));

            // The three interactions are expected newest first.
            Assert.Equal(new[] { xmlId, udf, smartCard }, TherapyDataRetrievalFacade.GetTherapyDataInteractionsByPatient(patientId, null, null).Select(i => i.InteractionId));
            PatientTherapyDeviceData ptd;
            Assert.True(TherapyDataRetrievalFacade.GetPTDForInteractionID(smartCard, out ptd));
            Assert.Equal(3, ptd.Sessions.Count);
            // Waveforms are not part of the loaded session data; they are attached to it only by
            // this call.
            TherapyDataRetrievalFacade.FindWaveformsForInteractionAndAttachToPTD(smartCard, ptd);
            Assert.Equal(new[] { 10.0, 20.0, 15.0 }, ptd.Sessions[0].Waveforms.Single().Values);
            PatientSummarizedTherapyData pstd;
            Assert.True(TherapyDataRetrievalFacade.GetPSTDForInteractionID(smartCard, out pstd));
            // One summarized day per night of the smart card download, and its 420 minutes per
            // session read back as 7 usage hours.
            Assert.Equal(new[] { Night, Night.AddDays(1), Night.AddDays(2) }, pstd.Days.Select(d => d.Date));
            Assert.Equal(7, pstd.Days[0].UsageHours);
            Assert.Equal(1.0, pstd.Days[1].AHI, 3);
            // This overload also takes the patient ID and is used for the device log download.
            Assert.True(TherapyDataRetrievalFacade.GetPSTDForInteractionID(patientId, udf, out pstd));
            Assert.Equal("SN11", pstd.Days.Single().SerialNumber);
            PatientTherapyDeviceDataRaw raw;
            Assert.True(TherapyDataRetrievalFacade.GetRawTherapyDataForInteractionID(smartCard, out raw));
            Assert.Equal("SmartCard", raw.DataType);
            Assert.Equal(companyId, TherapyDataParsingFacade.GetCompanyIDWithPatientId(patientId));
            Guid guid = PatientManagementFacade.GetPatientDetails(patientId).PatientGuid;
            // The serial with the later downloads is expected to have the higher latest app
            // session ID.
            Assert.True(TherapyDataParsingFacade.GetLatestPatientAppSessionIdBySerial(guid, "SN10") > TherapyDataParsingFacade.GetLatestPatientAppSessionIdBySerial(guid, "SN11"));

            int invalid;
            // Invalid data gets no interaction, so the out ID stays 0, but the raw bytes are kept
            // and can be read back by their invalid record ID.
            Assert.Equal(DeviceDataUploadStatus.InvalidData, TherapyDataParsingFacade.InsertSmartCardData(new byte[] { 0, 1 }, patientId, out invalid));
            Assert.Equal(0, invalid);
            int invalidUdf = 0;
            Assert.Equal(DeviceDataUploadStatus.InvalidData, TherapyDataParsingFacade.InsertUDFDeviceLog(TransportTypes.Modem, patientId, "SN12", "BiPAPAuto", "3.0", new byte[] { 9 }, ref invalidUdf));
            SmartCardDownloadStatistics card = TherapyDataRetrievalFacade.GetInvalidSmartCardsByCompany(companyId, null, null).Single();
            Assert.Equal(new byte[] { 0, 1 }, TherapyDataParsingFacade.GetInvalidSmartCardsByID(card.InvalidSmartCardID).Data);
            // A start bound one hour back still includes the invalid card, and its errors say why
            // it was refused.
            Assert.Contains("not a therapy download", TherapyDataParsingFacade.GetInvalidSmartCardsByCompany(companyId, DateTime.UtcNow.AddHours(-1), null).Single().Errors);
            InvalidUDFDownload log = TherapyDataParsingFacade.GetInvalidUDFDownloadsByCompany(companyId, null, null).Single();
            Assert.Equal("SN12", TherapyDataRetrievalFacade.GetInvalidUDFDownloadByID(log.InvalidUDFDownloadID).SerialNumber);
            Assert.True(TherapyDataRetrievalFacade.GetInvalidUDFDownloadErrorsByID(log.InvalidUDFDownloadID).All(e => e.IsFatal));
            // An end bound one day back excludes the invalid download stored just now.
            Assert.Empty(TherapyDataRetrievalFacade.GetInvalidUDFDownloadsByCompany(companyId, null, DateTime.UtcNow.AddDays(-1)));
        }

        [Fact]
        public void ConvertedDataIsInsertedOnceAndDeviceChangesAreNoticed()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            DownloadInfo first = TherapyDataParsingFacade.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsingFacade.ParseSmartCardData(DatabaseFixture.TherapyDownload("SN20", Night, 2, 360)));
            first.PatientID = patientId;
            // The insert succeeds for the patient's own company and returns false when given a
            // different company ID.
            Assert.True(TherapyDataInsertionFacade.InsertTherapyDeviceData(companyId, first, true, true, null, StoredTherapyDataTypes.SmartCard));
            Assert.False(TherapyDataInsertionFacade.InsertTherapyDeviceData(companyId + 1000, first, true, true, null, StoredTherapyDataTypes.SmartCard));

            bool insertTimeOut;
            // Inserting the same download again through the EDI path must not duplicate it: the
            // patient still has two sessions and one waveform.
            Assert.True(TherapyDataInsertionFacade.InsertEDITherapyDeviceData(companyId, first, out insertTimeOut));
            Assert.Equal(2, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM TherapySession WHERE PatientId = @patientId", new { patientId }));
            Assert.Equal(1, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM Waveform JOIN Interaction USING (InteractionId) WHERE PatientId = @patientId", new { patientId }));
            DownloadInfo other = TherapyDataParsingFacade.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsingFacade.ParseSmartCardData(DatabaseFixture.TherapyDownload("SN21", Night.AddDays(3), 1, 360)));
            other.PatientID = patientId;
            bool deviceReset;
            // A download from a different serial number sets deviceReset.
            Assert.True(TherapyDataInsertionFacade.InsertTherapyDeviceData(companyId, other, true, true, new byte[] { 7 }, StoredTherapyDataTypes.UDF, out deviceReset));
            Assert.True(deviceReset);

            Assert.True(TherapyDataInsertionFacade.InsertDeviceProperties(new Dictionary<DevicePropertyNames, string> { { DevicePropertyNames.BlowerHours, "1200" }, { DevicePropertyNames.Capabilities, "Humidifier" },
                { DevicePropertyNames.AutoTrialActive, "1" } }, patientId, "SN21", "REMstarAuto", "2.1"));
            // Both property dictionary types are stored for the same patient and device.
            Assert.True(TherapyDataInsertionFacade.InsertDeviceProperties(new Dictionary<MCDevicePropertyNames, string> { { MCDevicePropertyNames.ModemVersion, "4" } }, patientId, "SN21", "REMstarAuto", "2.1"));
            // Values are joined in the order of their property names, so this checks that all four
            // were stored.
            Assert.Equal("1,1200,Humidifier,4", DatabaseFixture.Sql<string>("SELECT group_concat(Value) FROM (SELECT Value FROM DeviceProperty WHERE PatientId = @patientId ORDER BY Name)", new { patientId }));
            // The three firmware lookups, by serial, by patient download and by last patient
            // download, all resolve to the stored 2.1.
            Assert.Equal(new[] { 2.1m, 2.1m, 2.1m }, new[] { PrescriptionsFacade.GetFirmwareFromSerialNumber("SN21"), PrescriptionsFacade.GetPatientDownloadFirmware("REMstarAuto", patientId),
                PrescriptionsFacade.GetFrimwareFromLastPatientDownload("REMstarAuto", patientId) });
            Assert.True(PrescriptionsFacade.GetPatientDeviceCapable("REMstarAuto", "Humidifier", patientId));
            Assert.True(PrescriptionsFacade.GetAutoTrialStatus("SN21").AutoTrialActive);
        }

        [Fact]
        public void SetConfigPacketsAreEncodedAndResponsesChecked()
        {
            DeviceRxData rx = new DeviceRxData();
            // Settings are written into the packet as name=value lines after the SETCONFIG header.
            rx.DeviceRxSettings.Add(new Dictionary<string, Setting> { { "Mode", new Setting { Name = "Mode", CurrentValue = "CPAP" } }, { "Pressure", new Setting { Name = "Pressure", CurrentValue = 9.5 } } });
            List<byte> packet = TherapyDataParsingFacade.EncodeRxSettingIntoUDFSetConfigPacket(rx, MediaControllerSettingType.Prescription, TransportTypes.Modem);
            // The packet's last byte is left out so that only the text part is compared.
            Assert.Equal("SETCONFIG Prescription\nMode=CPAP\nPressure=9.5\n", Encoding.UTF8.GetString(packet.Take(packet.Count - 1).ToArray()));

            List<byte> response = Encoding.UTF8.GetBytes("OK").ToList();
            // The response is "OK" plus one byte holding the sum of its bytes mod 256.
            response.Add((byte)(response.Sum(b => b) % 256));
            // Changing the first byte makes the sum no longer match the trailing byte.
            List<byte> corrupt = new List<byte>(response) { [0] = (byte)'X' };
            ArrayList log = new ArrayList();
            // A mismatched response is refused and left as it was, three bytes long, with nothing
            // logged.
            Assert.False(TherapyDataParsingFacade.CheckUDFSetConfigResponsePacket(TransportTypes.Modem, new List<byte> { 1, 0 }, corrupt, log, 1, "SN1"));
            Assert.Equal(3, corrupt.Count);
            Assert.Empty(log);
            // An accepted response has its trailing byte removed, leaving "OK", and adds one log
            // entry.
            Assert.True(TherapyDataParsingFacade.CheckUDFSetConfigResponsePacket(TransportTypes.Modem, new List<byte> { 1, 0 }, response, log, 1, "SN1"));
            Assert.Equal("OK", Encoding.UTF8.GetString(response.ToArray()));
            Assert.Single(log);
        }

        [Fact]
        public void PerformanceChecksAreParsedValidatedAndStored()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;

            // Codes that parse are returned in order, and any that don't are kept as their
            // original strings in InvalidCodes.
            DevicePerformanceCheckParseResults parsed = PerformanceCheckFacade.ParseAndValidatePerformanceCheckCodes(new List<string> { "1-40-47", "2-60-74", "3-10-99" });
            Assert.Equal(new[] { 1, 2 }, parsed.Codes.Select(c => c.CodeNumber));
            Assert.Equal("3-10-99", parsed.InvalidCodes.Single());
            Assert.True(PerformanceCheckFacade.ParsePerformanceCheckRaw(parsed.Codes[0]).Passed);
            // The same code fails under the default version and passes under Version2.
            Assert.False(PerformanceCheckFacade.ParsePerformanceCheckRaw(parsed.Codes[1]).Passed);
            Assert.True(PerformanceCheckFacade.ParsePerformanceCheckRaw(parsed.Codes[1], PerformanceCheckVersion.Version2).Passed);

            DevicePerformanceCheckInteractionData data = PerformanceCheckFacade.PopulatePerformanceCheckInteractionFromRaw(parsed.Codes, patientId, companyId, DalTransportTypes.Manual);
            Assert.True(PerformanceCheckFacade.ValidateInteractionData(data).IsValid);
            // Repeating a code and pointing the data at another company each give their own
            // validation error, in this order.
            data.PerformanceCodes.Add(parsed.Codes[0]);
            data.InteractionCompanyID = 1;
            Assert.Equal(new[] { "errPerformanceCheckPatientInvalid", "errPerformanceCheckCodeRepeated" }, PerformanceCheckFacade.ValidateInteractionData(data).Select(r => r.Key));

            Assert.True(TherapyDataInsertionFacade.InsertPerformanceCheckCode(parsed.Codes, patientId, companyId, SecurityFacade.CurrentIdentity.UserId, SecurityFacade.CurrentIdentity.Name));
            int interactionId = DatabaseFixture.Sql<int>("SELECT InteractionId FROM Interaction WHERE PatientId = @patientId AND InteractionType = 'PerformanceCheck'", new { patientId });
            DevicePerformanceCheckInteractionData stored;
            // Results are keyed by code, and the stored interaction data comes back through the
            // out parameter with the right company.
            Dictionary<int, PerformanceCheckBase> results = PerformanceCheckFacade.GetParsedPerformanceCheckCodesByInteractionId(interactionId, out stored);
            Assert.Equal(companyId, stored.InteractionCompanyID);
            Assert.Equal(new[] { true, false }, results.Values.Select(r => r.Passed));
        }
    }
}
