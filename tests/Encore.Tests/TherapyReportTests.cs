/*
 * Builds therapy reports with TherapyDataReportFacade and checks what they contain: the devices
 * and days they cover, the patient details attached to them, summary figures, and CSV export.
 * Reports can be built from a patient and a date range, from one interaction, from existing
 * settings, or from a referral download. PatientWithData gives each test a new company with one
 * mask list item and a patient with stored downloads. Other tests cover the patient therapy-data
 * and compliance queries, excluding and including days, reassigning a download between patients,
 * and the refusal of a user without access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers;
using Xunit;
using Zentevik.Obtedex.ActiveReports.DataContainers;

namespace Encore.Tests
{
    [Collection("Database")]
    public class TherapyReportTests
    {
        /// <summary>
        /// A fixed first night, so day lists and figures can be compared exactly.
        /// </summary>
        private static readonly DateTime Night = new DateTime(2026, 10, 1);

        /// <summary>A new patient with a download of nights of 5, 5 and 1 hours (the last day's flow waveform in the first night).</summary>
        private static int PatientWithData()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            // The company's single mask list item is later looked up by the prescription test.
            ListManagementFacade.SaveList(new List<EncoreListItem> { new EncoreListItem { Name = "Nasal mask", IsActive = true } }, ListTypes.MaskList);
            int patientId = DatabaseFixture.AddPatient().PatientID;
            ComplianceAndRecalculationTests.Store(patientId, Night, 2, 300, "SN-R");
            ComplianceAndRecalculationTests.Store(patientId, Night.AddDays(2), 1, 60, "SN-R");
            return patientId;
        }

        /// <summary>
        /// The status is checked before the dictionary is read, so an uncalculated report fails on
        /// the status and not on a missing key.
        /// </summary>
        private static double Statistic(TherapyDataReportFacade report, StatisticType type)
        {
            IDictionary<StatisticType, ISummaryStatistic> statistics;
            Assert.Equal(SummaryStatisticsStatus.OK, report.GetSummaryStatistics(out statistics));
            return statistics[type].Value;
        }

        [Fact]
        public void ReportsAreBuiltFromAPatientsRangeAnInteractionSettingsAndAReferralFile()
        {
            int patientId = PatientWithData();
            TherapyDataReportFacade report = TherapyDataReportFacade.Factory("1.0", patientId, Night, Night.AddDays(3), false, 7);
            Assert.Equal("SN-R", report.ReportSettings.DeviceData.DeviceSerialNumber);
            // The report is expected to show three days and to use a four-hour compliance minimum.
            Assert.Equal(3, report.ReportSettings.View.Day.Count);
            Assert.Equal(4, report.ReportSettings.MinimumComplianceHours);
            Assert.Equal(Night.AddDays(3), report.ReportLogic.SelectionEndDate);
            // No mask has been prescribed yet, so the report patient has no mask description.
            Assert.Null(((Patient)report.ReportSettings.Patient).CurrentMaskDescription);

            // Store returns the new interaction ID, and a report built from it covers only that
            // download's two nights and serial.
            int interactionId = ComplianceAndRecalculationTests.Store(patientId, Night.AddDays(5), 2, 480, "SN-I");
            report = TherapyDataReportFacade.Factory("1.0", interactionId, false, 7);
            Assert.Equal("SN-I", report.ReportSettings.DeviceData.DeviceSerialNumber);
            Assert.Equal(new[] { Night.AddDays(5), Night.AddDays(6) }, report.ReportLogic.ReportDays);
            // A report rebuilt from another report's settings covers the same days.
            Assert.Equal(2, TherapyDataReportFacade.Factory(report.ReportSettings).ReportLogic.Days.Count);

            var referral = new ReferralPatient { FirstName = "Ref", LastName = "Erred", DeviceSerialNumber = "SN-F" };
            SecurityFacade.CurrentIdentity.OfficeCountry = Country.Canada;
            // The referral download is read from bytes and not from stored data: four nights of
            // 420 minutes, each over the four-hour minimum, give 4 days and 100 percent.
            report = TherapyDataReportFacade.ProcessReferralPatientData("1.0", 0, DatabaseFixture.TherapyDownload("SN-F", Night, 4, 420), referral, 0);
            Assert.Equal("Ref", report.ReportSettings.Patient.FirstName);
            Assert.False(report.ReportSettings.IsOfficeInternational);
            Assert.Equal(4, Statistic(report, StatisticType.DaysUsedOverMinimum));
            Assert.Equal(100, Statistic(report, StatisticType.PercentDaysOverMinimum));
            // a night whose only wave is SpO2 is an oximetry day only
            report = TherapyDataReportFacade.ProcessReferralPatientData("1.0", 0,
                Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(DatabaseFixture.TherapyDownload("SN-F", Night, 1, 420)).Replace("Flow", "SpO2")), referral, 0);
            Assert.Empty(report.GetWaveFormDataDays());
            Assert.Equal(new[] { Night }, report.GetOximetryDataDays());
        }

        [Fact]
        public void TheReportsPatientHasItsPhysiciansPhotoMaskAndOfficeLogo()
        {
            int patientId = PatientWithData();
            var doctor = new Physician { AssociatedPerson = new Person { FirstName = "Ada", LastName = "Okafor" }, Title = "MD", Address = new AddressDC { Street1 = "9 Elm Street" } };
            doctor.ContactMethods.SetValue(ContactMethodType.Fax, "555-0102");
            Assert.True(ListManagementFacade.AddPhysician(doctor).IsValid);
            int id = doctor.AssociatedPerson.Id;
            // The same physician ID fills three roles, so each of them resolves to this physician.
            Assert.True(PatientManagementFacade.UpdatePatient(PatientManagementFacade.GetPatientDetails(patientId), null, id, id, id, out var results));
            PatientManagementFacade.SetPatientPhoto(patientId, new byte[] { 1 });
            OfficeManagementFacade.SetOfficeLogo(SecurityFacade.CurrentIdentity.OfficeId, new byte[] { 2 });
            int mask = ListManagementFacade.GetListItems(ListTypes.MaskList).Single().DataID;
            Assert.True(PrescriptionsFacade.SavePrescription(new MaskPrescriptionData { PatientID = patientId, MaskId = mask }, out results, false));

            Patient patient = (Patient)TherapyDataReportFacade.Factory(patientId, Night, Night.AddDays(3)).ReportSettings.Patient;
            Assert.Equal("MD MD MD 9 Elm Street 555-0102", string.Join(" ", patient.ClinicianTitle, patient.PrimaryCarePhysician.Title, patient.SleepDoctor.Title,
                patient.SleepDoctor.Address.Street1, patient.SleepDoctor.ContactMethods[ContactMethodType.Fax]));
            // The photo byte comes first and the office logo byte second, showing both reached the
            // report patient.
            Assert.Equal(new byte[] { 1, 2 }, patient.PatientPhoto.Concat(patient.Office.FacilityLogo));
            Assert.Equal("Nasal mask", PatientManagementFacade.GetPatientDemographics(patientId).CurrentMaskDescription);
        }

        [Fact]
        public void FiguresCountTheDaysOverTheMinimumAndExcludedDaysLeaveThem()
        {
            int patientId = PatientWithData();
            TherapyDataReportFacade report = TherapyDataReportFacade.Factory(patientId, Night, Night.AddDays(3));
            // The range holds four days with nights of 5, 5 and 1 hours and one empty day, so 2 of
            // 4 days are over the minimum: 50 percent.
            Assert.Equal(50, Statistic(report, StatisticType.PercentDaysOverMinimum));
            Assert.Equal(3, Statistic(report, StatisticType.DaysWithDeviceUsage));
            Assert.Equal(9.5, Statistic(report, StatisticType.AveragePressure));
            Assert.Equal(new[] { true, true, false }, report.GetPOUDays().Select(d => d.IsCompliant));
            Assert.Equal(new[] { Night.AddDays(3) }, report.GetNoDataDays());
            // The best 30-day window is expected to start on the first night and cover the 4 days
            // in range.
            Assert.Equal(Night, report.Best30inRangeStart);
            Assert.Equal(4, report.Best30inRangeNumberOfDays);

            // Excluding the 1-hour day and the empty day leaves 2 of 2 counted days over the
            // minimum: 100 percent.
            PatientTherapyDataManagementFacade.ExcludeDays(patientId, new[] { Night.AddDays(2), Night.AddDays(3) });
            Assert.Equal(100, Statistic(TherapyDataReportFacade.Factory(patientId, Night, Night.AddDays(3)), StatisticType.PercentDaysOverMinimum));
            // Built through this overload with its flag set, the report still counts all 4 days as
            // total days despite the exclusions.
            Assert.Equal(4, Statistic(TherapyDataReportFacade.Factory("1.0", patientId, Night, Night.AddDays(3), true, 4, false, 7), StatisticType.TotalDays));
            // Bringing back the 1-hour day gives 2 of 3 days over the minimum, which the report
            // rounds to 66.7.
            PatientTherapyDataManagementFacade.IncludeExcludeDays(patientId, new[] { Night.AddDays(2) }, new DateTime[0]);
            Assert.Equal(66.7, Statistic(TherapyDataReportFacade.Factory(patientId, Night, Night.AddDays(3)), StatisticType.PercentDaysOverMinimum));
            // Each change to exclusions writes one audit row, so two calls give two rows.
            Assert.Equal(2, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE PatientId = @patientId AND UserAction = @action",
                new { patientId, action = (int)UserAction.PatientDataExclusionChanged }));

            IDictionary<StatisticType, ISummaryStatistic> statistics;
            // A range with no data has no statistics calculated, no days of use and 7 empty days,
            // since both ends are counted.
            report = TherapyDataReportFacade.Factory(patientId, Night.AddDays(20), Night.AddDays(26));
            Assert.Equal(SummaryStatisticsStatus.NeverCalculated, report.GetSummaryStatistics(out statistics));
            Assert.Empty(report.GetPOUDays());
            Assert.Equal(7, report.GetNoDataDays().Count);
        }

        [Fact]
        public void CsvExportWritesTheChosenColumnsDailyOrAggregatedAndRefusesMixedDevices()
        {
            int patientId = PatientWithData();
            TherapyDataReportFacade report = TherapyDataReportFacade.Factory(patientId, Night, Night.AddDays(2));
            var columns = new List<TherapyDataCSVExportColumnName> { TherapyDataCSVExportColumnName.StartDate, TherapyDataCSVExportColumnName.DaysUsedOverMinimum, TherapyDataCSVExportColumnName.SerialNumber };
            string fileName;
            bool multiple;
            MemoryStream csv = report.GetDataForCSVReport(columns, false, report.ReportLogic, patientId, out fileName, out multiple);
            // The day column heading carries the four-hour minimum, and the aggregated export has
            // one row for the whole range.
            Assert.Equal("StartDate,Days >= 4 hours,SerialNumber\r\n2026-10-01,2,SN-R\r\n", Encoding.UTF8.GetString(csv.ToArray()));
            Assert.EndsWith(".csv", fileName);
            // With the daily flag set, the last row is the third night, whose 1 hour counts 0 days
            // over the minimum.
            csv = report.GetDataForCSVReport(columns, true, report.ReportLogic, patientId, out fileName, out multiple);
            Assert.EndsWith("2026-10-03,0,SN-R\r\n", Encoding.UTF8.GetString(csv.ToArray()));

            // A second serial inside the range makes the export refuse: it returns null and sets
            // multiple.
            ComplianceAndRecalculationTests.Store(patientId, Night.AddDays(3), 1, 300, "SN-2");
            report = TherapyDataReportFacade.Factory(patientId, Night, Night.AddDays(3));
            Assert.Null(report.GetDataForCSVReport(columns, false, report.ReportLogic, patientId, out fileName, out multiple));
            Assert.True(multiple);
        }

        [Fact]
        public void PatientTherapyDataGivesComplianceDatesDownloadsDeviceAndTime()
        {
            int patientId = PatientWithData();
            Assert.Equal(Night, PatientTherapyDataManagementFacade.GetFirstComplianceDate(patientId));
            Assert.Equal(Night.AddDays(2), PatientTherapyDataManagementFacade.GetLastComplianceDate(patientId));
            // The patient's day is expected to start at hour 12.
            Assert.Equal(12, PatientTherapyDataManagementFacade.GetPatientStartOfDayHour(patientId));
            Assert.Equal(2, PatientTherapyDataManagementFacade.GetPOUDays(patientId, Night, Night.AddDays(2), false, 4).Count(d => d.IsCompliant));
            // Only the first night of each stored download has a waveform, so these two days are
            // listed.
            Assert.Equal(new[] { Night, Night.AddDays(2) }, PatientTherapyDataManagementFacade.GetWaveFormDataDays(patientId, Night, Night.AddDays(2)));
            Assert.Empty(PatientTherapyDataManagementFacade.GetOximetryDataDays(patientId, Night, Night.AddDays(2)));
            DateTime? start = null, end = null;
            float percent = 0;
            // Three days are too few for the best 30-in-90 search.
            Assert.Equal(Best30in90ReturnCode.InsufficientData, PatientTherapyDataManagementFacade.FindBest30in90DaysCompliance(patientId, Night, Night.AddDays(2), ref start, ref end, ref percent, false));
            bool usage;
            Assert.False(PatientTherapyDataManagementFacade.FindCMSCompliancePeriod(patientId, ref start, ref end, out usage));

            var available = PatientTherapyDataManagementFacade.GetAvailableTherapyData(patientId);
            Assert.Equal(2, available.Count);
            // the company's device list has no such model: the device is named by its model, not by another company's list
            DeviceInfo device = PatientTherapyDataManagementFacade.GetDeviceTypeAndModel(available[0].InteractionID);
            Assert.Equal("REMstarAuto REMstarAuto", device.DeviceModel + " " + device.DeviceName);
            // A phone-in entry and a VIC entry are stored as compliance downloads next to the two
            // device downloads.
            Assert.True(PatientComplianceFacade.InsertAndValidatePhoneInData(new PhoneInComplianceInteractionData { PatientID = patientId, InteractionTime = DateTime.UtcNow, TherapyStartDate = Night, DaysInPeriod = 30, DaysUsed = 25, DaysOver4Hours = 20, Checksum = 5 }).IsValid);
            Assert.True(PatientComplianceFacade.InsertAndValidateComplianceVICData(new ComplianceVICInteractionData { PatientID = patientId, InteractionTime = DateTime.UtcNow, StartDateFromDevice = Night, DailyUsageMinutes = new[] { 300, 0, 420 }, Checkcode = 720 }).IsValid);
            Assert.Equal(25, PatientTherapyDataManagementFacade.GetPhoneInComplianceData(patientId).DaysUsed);
            Assert.Equal(new[] { 300, 0, 420 }, PatientTherapyDataManagementFacade.GetComplianceVICData(patientId).DailyUsageMinutes);
            // Two device downloads plus the phone-in and VIC entries make four.
            Assert.Equal(4, PatientTherapyDataManagementFacade.GetComplianceDownloads(patientId).Count);
            DatabaseFixture.Sql<int>("UPDATE Patient SET TimeZoneOffset = -5 WHERE PatientId = @patientId", new { patientId });
            var entered = TherapyDataReportFacade.Factory(patientId, Night, Night.AddDays(2)).ReportSettings.PatientEnteredCompliance;
            Assert.Equal(3, entered.Count);
            // The last patient-entered compliance entry is expected to span three days.
            Assert.Equal(3, (entered.Last().EndDate - entered.Last().StartDate).TotalDays);
            PatientComplianceFacade.InsertAndValidateComplianceVICData(new ComplianceVICInteractionData { PatientID = patientId, DailyUsageMinutes = new[] { 0 } });
            // A VIC entry given only one day of usage and no time is still stored, raising the
            // count to five.
            Assert.Equal(5, PatientTherapyDataManagementFacade.GetComplianceDownloads(patientId).Count);
            Assert.Equal(EDIJobStatus.Complete, PatientTherapyDataManagementFacade.GetPatientEDIStatus(patientId));

            Assert.Equal(-5, PatientTherapyDataManagementFacade.GetTimeZoneOffsetByPatient(patientId));
            Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalHours, PatientTherapyDataManagementFacade.GetTimeZoneOffsetByUser());
            // ConvertToLocalTime adds the offset in hours, so -5 moves the time five hours
            // earlier.
            Assert.Equal(Night.AddHours(-5), PatientTherapyDataManagementFacade.ConvertToLocalTime(Night, -5));
        }

        [Fact]
        public void ReassigningADownloadMovesItsDaysAndAuditsBothPatients()
        {
            int fromId = PatientWithData();
            int toId = DatabaseFixture.AddPatient().PatientID;
            // The first download, whose first session is the first night, is the one moved.
            int interactionId = PatientTherapyDataManagementFacade.GetComplianceDownloads(fromId).First(d => d.FirstSession.Date == Night).InteractionID;
            // From the first night on, the download's days move to the other patient, so the
            // original patient now starts on the third night and the new one ends on the second.
            PatientTherapyDataManagementFacade.ReassignTherapyDownload(toId, fromId, interactionId, Night);
            Assert.Equal(Night.AddDays(2), PatientTherapyDataManagementFacade.GetFirstComplianceDate(fromId));
            Assert.Equal(Night.AddDays(1), PatientTherapyDataManagementFacade.GetLastComplianceDate(toId));
            // Both patients get audit rows for the move, four in total.
            Assert.Equal(4, DatabaseFixture.Sql<int>("SELECT COUNT(*) FROM AuditLog WHERE PatientId IN (@fromId, @toId) AND UserAction IN (67, 68, 69)", new { fromId, toId }));

            // The support user lacks access to patient therapy data, so exclusion, download
            // listing and device lookup all throw.
            Assert.True(SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword) == Encore.DataContainers.Security.AuthenticationResult.Successful);
            Assert.Throws<Exception.SecurityException>(() => PatientTherapyDataManagementFacade.ExcludeDays(toId, new[] { Night }));
            Assert.Throws<Exception.SecurityException>(() => PatientTherapyDataManagementFacade.GetComplianceDownloads(toId));
            Assert.Throws<Exception.SecurityException>(() => PatientTherapyDataManagementFacade.GetDeviceTypeAndModel(interactionId));
        }
    }
}
