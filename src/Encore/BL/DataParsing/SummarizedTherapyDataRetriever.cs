using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Facades;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.BL.Summarization;
using Encore.DI;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Compliance figures over a patient's stored therapy days.
    /// </summary>
    public static class SummarizedTherapyDataRetriever
    {
        private const int Period = 30;
        private const double CMSHours = 4;
        private const int CMSNights = 21;

        private static List<SummarizedTherapyDay> Days(int patientId, DateTime? start, DateTime? end)
        {
            return ((ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess")).GetSummaries(patientId, start, end);
        }

        /// <summary>
        /// The 30-day window between the dates with the most compliant days (usage, or blower time, of at least the
        /// patient's minimum hours per day), the earliest of equals, and its percentage of compliant days.
        /// </summary>
        public static Best30in90ReturnCode FindBest30in90DaysCompliance(int patientId, DateTime startLookDate, DateTime endLookDate,
            out DateTime? foundRangeStart, out DateTime? foundRangeEnd, out float compliancePercent, bool reportComplianceByBlowerTime)
        {
            foundRangeStart = foundRangeEnd = null;
            compliancePercent = 0;
            if ((endLookDate.Date - startLookDate.Date).Days + 1 < Period)
            {
                return Best30in90ReturnCode.InsufficientData;
            }
            List<SummarizedTherapyDay> days = Days(patientId, startLookDate, endLookDate);
            if (days.Count == 0)
            {
                return Best30in90ReturnCode.NoData;
            }
            int minimumHours = AppConfigFacade.Factory().GetEntitySettings(new[] { EntitySettingDefinitions.MinHoursPerDay }, EntityHierarchyLevel.Patient, patientId)
                .Single().GetValue<int>();
            HashSet<DateTime> compliant = new HashSet<DateTime>(days.Where(d => (reportComplianceByBlowerTime ? d.BlowerHours : d.UsageHours) >= minimumHours).Select(d => d.Date));
            int best = -1;
            for (DateTime start = startLookDate.Date; start.AddDays(Period - 1) <= endLookDate.Date; start = start.AddDays(1))
            {
                int count = Enumerable.Range(0, Period).Count(i => compliant.Contains(start.AddDays(i)));
                if (count > best)
                {
                    best = count;
                    foundRangeStart = start;
                    foundRangeEnd = start.AddDays(Period - 1);
                }
            }
            compliancePercent = best * 100f / Period;
            return Best30in90ReturnCode.Success;
        }

        /// <summary>
        /// Keeps the given period when at least 21 of its 30 nights have 4 hours of usage; else looks, within the first
        /// 90 days of therapy, for the first 30-day period that has, and updates the dates when one is found.
        /// Returns whether a new period was found; usage is the nights of 4 hours in the period kept or found.
        /// </summary>
        public static bool FindCMSCompliancePeriod(int patientId, ref DateTime? start, ref DateTime? end, out bool usage)
        {
            List<SummarizedTherapyDay> days = Days(patientId, null, null);
            List<DateTime> nights = days.Where(d => d.UsageHours >= CMSHours).Select(d => d.Date).ToList();
            Func<DateTime, int> count = from => nights.Count(n => n >= from && n < from.AddDays(Period));
            usage = start.HasValue && count(start.Value.Date) >= CMSNights;
            if (usage || nights.Count == 0)
            {
                return false;
            }
            for (DateTime from = days[0].Date; from <= days[0].Date.AddDays(90 - Period); from = from.AddDays(1))
            {
                if (count(from) >= CMSNights)
                {
                    start = from;
                    end = from.AddDays(Period - 1);
                    usage = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>The patient's stored therapy days between the dates, without the excluded days unless asked for.</summary>
        public static PatientSummarizedTherapyData GetPSTD(int patientId, DateTime startDate, DateTime endDate, bool includeExcludedDays)
        {
            IList<DateTime> excluded = includeExcludedDays ? new List<DateTime>()
                : ((ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess")).GetExcludedDays(patientId);
            return new PatientSummarizedTherapyData { Days = Days(patientId, startDate, endDate).Where(d => !excluded.Contains(d.Date)).ToList() };
        }

        /// <summary>
        /// Reads a referral patient's therapy file through the parser, without storing it, and summarizes its sessions
        /// by the start-of-day hour and time zone given.
        /// </summary>
        public static PatientTherapyDeviceData ProcessReferralPatientData(byte[] data, int startOfDayHour, double tzOffset, out PatientSummarizedTherapyData pstd)
        {
            PatientTherapyDeviceData ptd = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsing.ParseSmartCardData(data)).TherapyData;
            pstd = new PatientSummarizedTherapyData { Days = TherapyDataSummarizer.Summarize(ptd.Sessions, startOfDayHour, tzOffset, ptd.SerialNumber) };
            return ptd;
        }

        /// <summary>Stores on the patient the best 30 days of the last 90 days with data.</summary>
        public static void UpdateBest30in90DaysCompliance(int patientID, bool reportComplianceByBlowerTime)
        {
            List<SummarizedTherapyDay> days = Days(patientID, null, null);
            DateTime? start = null, end = null;
            float percent = 0;
            if (days.Count > 0)
            {
                DateTime last = days[days.Count - 1].Date;
                FindBest30in90DaysCompliance(patientID, last.AddDays(-89), last, out start, out end, out percent, reportComplianceByBlowerTime);
            }
            ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).SetBest30Compliance(patientID, start, end, percent);
        }
    }
}
