/*
 * Checks the compliance, therapy-summary, media-reader and recalculation facades against the
 * database shared through the "Database" collection. Each test first signs in as administrator of
 * a new company, because AddPatient puts the patient in the signed-in user's office. Then it
 * stores therapy downloads or compliance data through the facades and asserts what the views,
 * queries and raw SQL return. Store is the shared helper: it uploads a download and then works
 * through the recalculation queue, so summaries exist before any view is read. All dates are day
 * offsets from Night.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.PatientRecalculation;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;
using Zentevik.Obtedex.ActiveReports.DataContainers;

namespace Encore.Tests
{
    /// <summary>
    /// Tests in this collection share one DatabaseFixture, which sets ENCORE_DB before any facade
    /// runs; test parallelization is disabled for the assembly, so sign-ins and queue contents do
    /// not collide.
    /// </summary>
    [Collection("Database")]
    public class ComplianceAndRecalculationTests
    {
        /// <summary>
        /// Base night that every stored session and queried range is offset from, in days.
        /// </summary>
        private static readonly DateTime Night = new DateTime(2026, 9, 1);

        /// <summary>Stores a download of the nights for the patient and processes the recalculation queue; its interaction.</summary>
        internal static int Store(int patientId, DateTime firstNight, int nights, int usageMinutes, string serial = "SN-C")
        {
            int interactionId;
            // The generated download has one session per night at 22:00 with usageMinutes of use
            // and usageMinutes + 10 in the next field, plus one flow waveform in the first night.
            Assert.Equal(DeviceDataUploadStatus.Success, TherapyDataParsingFacade.InsertSmartCardData(DatabaseFixture.TherapyDownload(serial, firstNight, nights, usageMinutes), patientId, out interactionId));
            // The queue is read with (100, 0) and every item it hands out is processed, whichever
            // patient queued it.
            foreach (RecalculationItem item in PatientRecalculationFacade.GetPatientRecalculationQueueItems(100, 0))
            {
                Assert.Equal(RecalculationErrorStatus.Success, PatientRecalculationFacade.ProcessQueueItem(item));
            }
            return interactionId;
        }

        [Fact]
        public void StoredTherapyDataIsSummarizedPerDayAndViewed()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            // Five nights of 300 minutes give nights 0 to 4 at 5 usage hours each.
            Store(patientId, Night, 5, 300);

            PatientSummarizedTherapyDataView view;
            // The view spans days 0 to 9 and leaves out day 2 through the date list; it returns
            // true because the range holds stored nights.
            Assert.True(PatientSummarizedTherapyDataViewFacade.View(patientId, new EncoreDay(Night), new EncoreDay(Night.AddDays(9)), new List<DateTime> { Night.AddDays(2) }, out view));
            // Days 5 to 9 have no sessions and day 2 is left out, so only offsets 0, 1, 3 and 4
            // come back.
            Assert.Equal(new[] { 0, 1, 3, 4 }, view.Day.Select(d => (d.Date - Night).Days));
            // 300 minutes / 60 = 5 hours.
            Assert.Equal(5, view.Day[0].UsageHours);
            // Only the first night has the WAVE line from TherapyDownload.
            Assert.True(view.Day[0].HasWaveform);
            // The last stored night is Night + 4, even though the range runs to Night + 9.
            Assert.Equal(Night.AddDays(4), view.DataEndDate);
            // Days 20 to 25 hold no sessions, so View returns false.
            Assert.False(PatientSummarizedTherapyDataViewFacade.View(patientId, new EncoreDay(Night.AddDays(20)), new EncoreDay(Night.AddDays(25)), null, out view));
            // Single holds because one Store call created exactly one interaction.
            int interactionId = TherapyDataRetrievalFacade.GetTherapyDataInteractionsByPatient(patientId, null, null).Single().InteractionId;
            // Viewing by interaction with an empty exclusion list returns all five stored nights.
            Assert.True(PatientSummarizedTherapyDataViewFacade.View(patientId, interactionId, new List<DateTime>(), out view));
            Assert.Equal(5, view.Day.Count);
        }

        [Fact]
        public void ComplianceWindowsAreFoundByUsageOrBlowerTime()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            // Nights 0 to 19 get 300 minutes (5 hours) each.
            Store(patientId, Night, 20, 300);
            // Nights 20 to 40 get 235 minutes of use, and 245 in the second session field.
            Store(patientId, Night.AddDays(20), 21, 235);
            DateTime? start, end;
            float percent;

            // 41 nights are stored, so InsufficientData here comes from the span Night to Night +
            // 28 being shorter than a 30-day window.
            Assert.Equal(Best30in90ReturnCode.InsufficientData, PatientComplianceFacade.FindBest30in90DaysCompliance(patientId, Night, Night.AddDays(28), out start, out end, out percent, false));
            // The 60 days before the first night hold no sessions, so the result is NoData rather
            // than InsufficientData.
            Assert.Equal(Best30in90ReturnCode.NoData, PatientComplianceFacade.FindBest30in90DaysCompliance(patientId, Night.AddDays(-60), Night.AddDays(-1), out start, out end, out percent, false));
            Assert.Equal(Best30in90ReturnCode.Success, PatientComplianceFacade.FindBest30in90DaysCompliance(patientId, Night, Night.AddDays(89), out start, out end, out percent, false));
            // The best window starts on the first night.
            Assert.Equal(Night, start);
            // Worked value: that window covers nights 0 to 29, of which nights 0 to 19 reach 4
            // hours. 20 * 100 / 30 = 66.667, compared to 3 decimals.
            Assert.Equal(20 * 100f / 30, percent, 3);
            // 235 minutes of usage is under the 4 hours, its 245 minutes of blower time is not
            PatientComplianceFacade.FindBest30in90DaysCompliance(patientId, Night, Night.AddDays(89), out start, out end, out percent, true);
            // Counting blower time, all 30 nights reach 240 minutes, so the percentage is 100.
            Assert.Equal(100f, percent);

            // With false (usage), the best percentage, 66.667, is written to the patient row.
            PatientComplianceFacade.UpdateBest30in90DaysCompliance(patientId, false);
            // Read back with raw SQL to prove it was persisted, not only returned.
            Assert.Equal(20 * 100.0 / 30, DatabaseFixture.Sql<double>("SELECT Best30Percent FROM Patient WHERE PatientId = @patientId", new { patientId }), 3);

            // exactly 21 of 30 nights of 4 hours (70%) is a CMS period, 20 is not
            start = end = null;
            bool usage;
            // At this point no 30-night window holds 21 four-hour nights, so the search fails and
            // leaves start null.
            Assert.False(PatientComplianceFacade.FindCMSCompliancePeriod(patientId, ref start, ref end, out usage));
            Assert.Null(start);
            // Storing night 20 again at 300 minutes makes it a 4-hour night, so nights 0 to 20
            // give 21 of the 30 in the first window.
            Store(patientId, Night.AddDays(20), 1, 300);
            Assert.True(PatientComplianceFacade.FindCMSCompliancePeriod(patientId, ref start, ref end, out usage));
            // usage true reports that the period was met by usage time.
            Assert.True(usage);
            Assert.Equal(Night, start);
            // When start and end still hold the found period, a second search returns false.
            Assert.False(PatientComplianceFacade.FindCMSCompliancePeriod(patientId, ref start, ref end, out usage));
            // searched from the first night of therapy, not the first of 4 hours
            patientId = DatabaseFixture.AddPatient().PatientID;
            // Nights 0 to 9 have only 120 minutes (2 hours).
            Store(patientId, Night, 10, 120);
            // Nights 10 to 39 have 300 minutes.
            Store(patientId, Night.AddDays(10), 30, 300);
            start = null;
            Assert.True(PatientComplianceFacade.FindCMSCompliancePeriod(patientId, ref start, ref end, out usage));
            // Worked value: the window from Night holds nights 10 to 29, which is 20 qualifying
            // nights. The window from Night + 1 holds nights 10 to 30, which is 21 (70%), so the
            // period starts at Night + 1.
            Assert.Equal(Night.AddDays(1), start);
        }

        [Fact]
        public void PhoneInAndPvicComplianceAreValidatedStoredAndAudited()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            // Thirty days in the period, 25 used and 20 over 4 hours, with checksum 5; the next
            // assertion accepts these values.
            var phoneIn = new PhoneInComplianceInteractionData { PatientID = patientId, InteractionTime = DateTime.UtcNow, DaysInPeriod = 30, DaysUsed = 25, DaysOver4Hours = 20, Checksum = 5 };
            Assert.True(PatientComplianceFacade.InsertAndValidatePhoneInData(phoneIn).IsValid);
            phoneIn.Checksum = 1;
            // Changing only the checksum yields exactly one validation failure, keyed as shown.
            Assert.Equal("PhoneInComplianceVR_ChecksumInvalid", PatientComplianceFacade.InsertAndValidatePhoneInData(phoneIn).Single().Key);
            phoneIn.DaysUsed = 40;
            // DaysUsed 40 exceeds DaysInPeriod 30 and adds a second failure next to the bad
            // checksum.
            Assert.Equal(2, PatientComplianceFacade.InsertAndValidatePhoneInData(phoneIn).Count());
            // Three insert calls leave two phone-in interactions and two audit rows, so not every
            // call is stored.
            Assert.Equal(2, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM Interaction WHERE PatientId = @patientId AND InteractionType = 'PhoneIn'", new { patientId }));
            Assert.Equal(2, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE PatientId = @patientId AND UserAction = @action", new { patientId, action = (int)UserAction.PhoneInComplianceDataReceived }));

            // Three days of usage minutes starting at Night, with a checkcode the facade rejects.
            var vic = new ComplianceVICInteractionData { PatientID = patientId, InteractionTime = DateTime.UtcNow, StartDateFromDevice = Night, DailyUsageMinutes = new[] { 300, 0, 420 }, Checkcode = 999 };
            // The single failure is the checkcode.
            Assert.Equal("ComplianceVICVR_CheckcodeInvalid", PatientComplianceFacade.InsertAndValidateComplianceVICData(vic).Single().Key);
            // Recalculates summaries directly rather than through the queue; the returned status
            // is not checked.
            PatientRecalculationFacade.RecalculateTherapyDataByPatient(patientId, RecalculationTypes.Summaries, out RecalculationErrorStatus status);
            PatientSummarizedTherapyDataView view;
            PatientSummarizedTherapyDataViewFacade.View(patientId, new EncoreDay(Night), new EncoreDay(Night.AddDays(5)), null, out view);
            // Despite the rejected checkcode, the 300 and 420 minute days appear as 5 and 7 hours.
            // The zero-minute day yields no summarized day.
            Assert.Equal(new[] { 5.0, 7.0 }, view.Day.Select(d => d.UsageHours));
            // The VIC data is audited as a synthesized full file exactly once.
            Assert.Equal(1, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE PatientId = @patientId AND UserAction = @action", new { patientId, action = (int)UserAction.ImportSynthesized100PercentFileFromPVICDataReceived }));

            Store(patientId, Night.AddDays(10), 1, 300);
            // Store's default serial is the last device seen for the patient.
            Assert.Equal("SN-C", PatientComplianceFacade.GetLastDeviceSNByPatientId(patientId));
        }

        [Fact]
        public void CardReadersAreListedPreparedAndReadForTherapyData()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            int patientId = DatabaseFixture.AddPatient().PatientID;
            // A fresh temp folder acts as the media root; each subfolder is one card reader.
            string media = Path.Combine(Path.GetTempPath(), "encore-media-" + Guid.NewGuid().ToString("N"));
            // ReaderA stays empty and ReaderB gets a two-night download at 360 minutes plus a
            // properties file.
            Directory.CreateDirectory(Path.Combine(media, "ReaderA"));
            Directory.CreateDirectory(Path.Combine(media, "ReaderB"));
            File.WriteAllBytes(Path.Combine(media, "ReaderB", "therapy.dat"), DatabaseFixture.TherapyDownload("SN-M", Night, 2, 360));
            File.WriteAllText(Path.Combine(media, "ReaderB", "properties.txt"), "BlowerHours=900\n");
            // ENCORE_MEDIA has to point at the folder before the reader calls below.
            Environment.SetEnvironmentVariable("ENCORE_MEDIA", media);
            List<MediaDescriptor> readers;

            Assert.Equal(MediaControllerStatus.Success, PatientComplianceFacade.WhatMediaReadersArePresent(out readers));
            // Readers come back named after their folders in this order, so readers[0] is ReaderA
            // and readers[1] is ReaderB.
            Assert.Equal(new[] { "ReaderA", "ReaderB" }, readers.Select(r => r.ReaderName));
            bool isEmpty;
            PatientComplianceFacade.IsMediaEmpty(readers[0], out isEmpty);
            Assert.True(isEmpty);
            DeviceDataUploadStatus upload;
            int interactionId;
            // An empty reader gives NoMedia instead of an upload.
            Assert.Equal(MediaControllerStatus.NoMedia, PatientComplianceFacade.DownloadTherapyData(readers[0], patientId, out upload, out interactionId));

            Assert.Equal(MediaControllerStatus.Success, PatientComplianceFacade.InitializeMedia(readers[0], DeviceMediaClass.CompactFlash));
            // InitializeMedia records the media class as text in the reader folder.
            Assert.Equal("CompactFlash", File.ReadAllText(Path.Combine(media, "ReaderA", "media.class")));
            PatientComplianceFacade.UninitializeMedia(readers[0], DeviceMediaClass.CompactFlash);
            PatientComplianceFacade.WriteGuid(readers[0], patientId);
            // WriteGuid writes the patient's stored PatientGuid to patient.guid.
            Assert.Equal(PatientManagementFacade.GetPatientDetails(patientId).PatientGuid.ToString(), File.ReadAllText(Path.Combine(media, "ReaderA", "patient.guid")));
            PatientComplianceFacade.Erase(readers[0]);
            PatientComplianceFacade.IsMediaEmpty(readers[0], out isEmpty);
            // After Erase the reader is empty again, even though media.class and patient.guid were
            // written to it.
            Assert.True(isEmpty);

            Assert.Equal(MediaControllerStatus.Success, PatientComplianceFacade.DownloadTherapyData(readers[1], patientId, out upload, out interactionId));
            Assert.Equal(DeviceDataUploadStatus.Success, upload);
            // The upload's interaction holds two sessions, one per downloaded night.
            Assert.Equal(2, TherapyDataRetrievalFacade.GetTherapyDataInteractionsByPatient(patientId, null, null).Single(i => i.InteractionId == interactionId).SessionCount);
            // The BlowerHours line of properties.txt is stored as a device property of serial
            // SN-M.
            Assert.Equal("900", DatabaseFixture.Sql<string>("SELECT Value FROM DeviceProperty WHERE PatientId = @patientId AND SerialNumber = 'SN-M'", new { patientId }));
            // The download is audited once as UploadCompliance.
            Assert.Equal(1, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE PatientId = @patientId AND UserAction = @action", new { patientId, action = (int)UserAction.UploadCompliance }));
        }

        [Fact]
        public void PatientFactsOfTheComplianceScreens()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            var patient = DatabaseFixture.AddPatient();
            patient.PatientTimeZoneOffset = -5;
            patient.FacilityPatientID = "MRN-42";
            ValidationResults results;
            // Saving the time zone offset and facility ID through UpdatePatient makes them visible
            // to the compliance lookups below.
            Assert.True(PatientManagementFacade.UpdatePatient(patient, null, 0, 0, 0, out results));
            DeviceRxData rx = new DeviceRxData { PatientID = patient.PatientID, DeviceModel = "REMstarPro", SerialNumber = "P1234567" };
            rx.DeviceRxSettings.Add(new Dictionary<string, Setting> { { "Mode", new Setting { Name = "Mode", CurrentValue = "CPAP" } }, { "CPAP Pressure", new Setting { Name = "CPAP Pressure", CurrentValue = "10" } } });
            bool resetModem, clearWarning;
            // Saving a prescription gives the patient a current device prescription date.
            Assert.True(PrescriptionsFacade.SavePrescription(rx, out results, false, out resetModem, out clearWarning));

            // That date is the save time in UTC, so it is within 5 minutes of now.
            Assert.True((DateTime.UtcNow - PatientComplianceFacade.GetCurrentDevicePrescriptionDate(patient.PatientID)).TotalMinutes < 5);
            Assert.Equal(-5, PatientComplianceFacade.GetPatientTimeZone(patient.PatientID).TimeZoneOffset);
            Assert.Equal("REMstar Pro", PatientComplianceFacade.GetDeviceDescriptionByUnitModel("560P"));
            // The UUID lookup returns the FacilityPatientID that was set above.
            Assert.Equal("MRN-42", PatientComplianceFacade.GetPatientUUIDByPatientId(patient.PatientID));
            var vic = new ComplianceVICInteractionData { PatientID = patient.PatientID, StartDateFromDevice = Night, DailyUsageMinutes = new[] { 300 }, Checkcode = 300 };
            // The result is ignored; the call fills vic.InteractionID, which the next line reads.
            PatientComplianceFacade.InsertAndValidateComplianceVICData(vic);
            TherapyDataRetrievalFacade.GetPSTDForInteractionID(patient.PatientID, vic.InteractionID, out var pstd);
            // The single VIC day is Night.
            Assert.Equal(Night, pstd.Days.Single().Date);
        }

        [Fact]
        public void TheRecalculationQueueHandsOutLocksAndRecoversItems()
        {
            int companyId = DatabaseFixture.SignInAsAdminOfNewCompany();
            int officeId = SecurityFacade.CurrentIdentity.OfficeId;
            // Empties the queue first, so the positions and lock results below count only this
            // test's items.
            PatientRecalculationFacade.GetPatientRecalculationQueueItems(1000, 0).ToList().ForEach(i => PatientRecalculationFacade.DeleteRecalculationQueueItem(i.QueueId));
            int first = DatabaseFixture.AddPatient().PatientID;
            int second = DatabaseFixture.AddPatient().PatientID;
            bool isRecalculating;
            int percent;
            Assert.True(PatientRecalculationFacade.GetOfficeRecalculationStatus(officeId, out isRecalculating, out percent));
            // With nothing queued for the office, its progress reads 100 percent.
            Assert.Equal(100, percent);

            PatientRecalculationFacade.AddPatientsByOfficeToRecalculationQueue(officeId, RecalculationTypes.Summaries);
            PatientRecalculationFacade.AddPatientToRecalculationQueue(second, RecalculationTypes.SummariesAndCompliance);
            PatientRecalculationFacade.AddPatientsByCompanyToRecalculationQueue(companyId, RecalculationTypes.Summaries);
            // first is queued last, with a date range and a further argument.
            PatientRecalculationFacade.AddPatientToRecalculationQueue(first, RecalculationTypes.Summaries, Night, Night.AddDays(1), 2);
            long place, queueId;
            bool isLocked;
            PatientRecalculationFacade.GetPatientRecalculationStatus(first, true, out isRecalculating, out place, out isLocked, out queueId);
            Assert.True(isRecalculating);
            // The status reports first as queued, at place 2.
            Assert.Equal(2, place);

            IList<RecalculationItem> locked = PatientRecalculationFacade.GetPatientRecalculationQueueItems(2, 1);
            // Handing out items with (2, 1) returns second before first and locks both.
            Assert.Equal(new[] { second, first }, locked.Select(i => i.PatientId));
            PatientRecalculationFacade.GetPatientRecalculationStatus(second, false, out isRecalculating, out place, out isLocked, out queueId);
            // A handed-out item reads as locked, and its patient as recalculating.
            Assert.True(isLocked);
            Assert.True(PatientRecalculationFacade.IsPatientRecalculating(second));
            Assert.True(PatientRecalculationFacade.UnlockRecalculationQueueItems(locked.Select(i => i.QueueId).ToList()));
            // Unlocking the same items again returns false once they are no longer locked.
            Assert.False(PatientRecalculationFacade.UnlockRecalculationQueueItems(locked.Select(i => i.QueueId).ToList()));
            locked = PatientRecalculationFacade.GetPatientRecalculationQueueItems(1, 0);
            DatabaseFixture.Sql<int>("UPDATE RecalculationQueue SET LockedAt = datetime('now', '-3 hours') WHERE QueueItemId = @id", new { id = locked[0].QueueId });
            // Backdating the lock by three hours makes RecoverStalledRecalculationJobs(2) return
            // that item's id.
            Assert.Equal(new[] { locked[0].QueueId }, PatientRecalculationFacade.RecoverStalledRecalculationJobs(2));
            PatientRecalculationFacade.DeleteRecalculationQueueItem(locked[0].QueueId);

            RecalculationErrorStatus status;
            PatientRecalculationFacade.RecalculateTherapyDataByPatient(first, RecalculationTypes.Summaries, out status);
            PatientRecalculationFacade.RecalculateTherapyDataByPatient(second, RecalculationTypes.Summaries, out status);
            // Direct recalculation leaves no queued work for first.
            Assert.False(PatientRecalculationFacade.IsPatientRecalculating(first));
            PatientRecalculationFacade.GetOfficeRecalculationStatus(officeId, out isRecalculating, out percent);
            // The office no longer reports recalculation.
            Assert.False(isRecalculating);
            PatientRecalculationFacade.RecalculateTherapyDataByPatient(-1, RecalculationTypes.Summaries, out status);
            // An unknown patient id reports PatientNotFound through status.
            Assert.Equal(RecalculationErrorStatus.PatientNotFound, status);

            Store(first, Night, 2, 300);
            // Marks first's summarized days as calculated 40 days ago.
            DatabaseFixture.Sql<int>("UPDATE SummarizedTherapyDay SET Calculated = datetime('now', '-40 days') WHERE PatientId = @first", new { first });
            PatientRecalculationFacade.CleanSummarizedDataCache();
            // CleanSummarizedDataCache then puts first back into recalculation.
            Assert.True(PatientRecalculationFacade.IsPatientRecalculating(first));
            PatientRecalculationFacade.CleanSummarizedDataCache(1);
        }

        [Fact]
        public void UsersWithoutTheContextAreRefused()
        {
            // The support user has no patient context for these calls.
            Assert.Equal(DataContainers.Security.AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            DateTime? start = null, end = null;
            // Every call here reads or writes patient compliance data.
            var calls = new List<Action>
            {
                () => PatientComplianceFacade.InsertPhoneInData(new PhoneInComplianceInteractionData()),
                () => PatientComplianceFacade.InsertAndValidateComplianceVICData(new ComplianceVICInteractionData()),
                () => PatientComplianceFacade.GetPatientTimeZone(1),
                () => PatientComplianceFacade.FindBest30in90DaysCompliance(1, Night, Night, out start, out end, out float percent, false),
                () => PatientComplianceFacade.FindCMSCompliancePeriod(1, ref start, ref end, out bool usage)
            };

            // Each call must throw the SecurityException, not fail in some other way.
            Assert.All(calls, call => Assert.Throws<Exception.SecurityException>(call));
        }
    }
}
