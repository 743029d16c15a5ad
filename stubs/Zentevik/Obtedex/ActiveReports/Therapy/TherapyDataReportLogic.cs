// Stand-in for the report arithmetic of the maker's report library (Zentevik.Obtedex.ActiveReports), which no package
// registry serves: compliance and clinical figures, pattern of use, waveform days and CSV rows computed from the
// view of therapy days a report is given, written from Encore's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zentevik.Obtedex.ActiveReports.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.ActiveReports.Therapy
{
    /// <summary>
    /// The figures of a therapy report over its selected days: the inactive days are left out, a day is used when it
    /// has usage (or blower) hours and compliant when they reach the minimum hours.
    /// </summary>
    public class TherapyDataReportLogic : IDisposable
    {
        private const double HectopascalPerCmH2O = 0.980665;

        public TherapyDataReportLogic(TherapyReportSettings settings)
        {
            Settings = settings;
            SelectionStartDate = (settings.SelectionStart != default(DateTime) ? settings.SelectionStart : settings.View.RangeStart).Date;
            SelectionEndDate = (settings.SelectionEnd != default(DateTime) ? settings.SelectionEnd : settings.View.RangeEnd).Date;
            HashSet<DateTime> inactive = new HashSet<DateTime>(settings.InactiveDays.Select(d => d.Date));
            ReportDays = new List<DateTime>();
            for (DateTime day = SelectionStartDate; day <= SelectionEndDate; day = day.AddDays(1))
            {
                if (!inactive.Contains(day))
                {
                    ReportDays.Add(day);
                }
            }
            HashSet<DateTime> reportDays = new HashSet<DateTime>(ReportDays);
            Days = settings.View.Day.Where(d => reportDays.Contains(d.Date)).ToList();
            FindBest30inRange();
        }

        public TherapyReportSettings Settings { get; private set; }
        public IReportPatient PatientDemographics { get { return Settings.Patient; } }
        public float MinimumComplianceHours { get { return Settings.MinimumComplianceHours; } }
        public DateTime SelectionStartDate { get; private set; }
        public DateTime SelectionEndDate { get; private set; }

        public bool IsBest30inRangeDateRange { get; set; }
        public DateTime Best30inRangeStartDate { get; set; }
        public DateTime Best30inRangeEndDate { get; set; }
        public int Best30inRangeNumberOfDays { get; set; }

        /// <summary>The selected days that count: every day of the selection but the inactive ones.</summary>
        public List<DateTime> ReportDays { get; private set; }

        /// <summary>The report days with data.</summary>
        public List<SummarizedTherapyDay> Days { get; private set; }

        public bool HasData
        {
            get { return Days.Count > 0; }
        }

        /// <summary>The days with a flow (waveform) or SpO2 channel, with the channels.</summary>
        public SortedList<DateTime, List<PeriodicChannelTypes>> WaveFormTypesByDate
        {
            get
            {
                SortedList<DateTime, List<PeriodicChannelTypes>> types = new SortedList<DateTime, List<PeriodicChannelTypes>>();
                foreach (SummarizedTherapyDay day in Days.Where(d => d.HasWaveform || d.HasOximetry))
                {
                    List<PeriodicChannelTypes> channels = new List<PeriodicChannelTypes>();
                    if (day.HasWaveform)
                    {
                        channels.Add(PeriodicChannelTypes.Flow);
                    }
                    if (day.HasOximetry)
                    {
                        channels.Add(PeriodicChannelTypes.SPO2);
                    }
                    types.Add(day.Date, channels);
                }
                return types;
            }
        }

        public double HoursOf(SummarizedTherapyDay day)
        {
            return Settings.ReportComplianceByBlowertime ? day.BlowerHours : day.UsageHours;
        }

        public bool IsCompliant(SummarizedTherapyDay day)
        {
            return HoursOf(day) >= MinimumComplianceHours;
        }

        /// <summary>Days, used days, compliant days, their percentage of the days and the average hours of the used days.</summary>
        public Dictionary<StatisticType, double> ComplianceFigures(IList<SummarizedTherapyDay> days, int totalDays)
        {
            List<SummarizedTherapyDay> used = days.Where(d => HoursOf(d) > 0).ToList();
            int compliant = used.Count(IsCompliant);
            return new Dictionary<StatisticType, double>
            {
                { StatisticType.TotalDays, totalDays },
                { StatisticType.DaysWithDeviceUsage, used.Count },
                { StatisticType.DaysUsedOverMinimum, compliant },
                { StatisticType.PercentDaysOverMinimum, totalDays == 0 ? 0 : Math.Round(100.0 * compliant / totalDays, 1) },
                { StatisticType.AverageUsageHours, used.Count == 0 ? 0 : Math.Round(used.Average(HoursOf), 2) }
            };
        }

        /// <summary>Averages of pressures (in the unit of pressure), leak and AHI over the used days; none when no day was used.</summary>
        public Dictionary<StatisticType, double> ClinicalFigures(IList<SummarizedTherapyDay> days)
        {
            List<SummarizedTherapyDay> used = days.Where(d => HoursOf(d) > 0).ToList();
            Dictionary<StatisticType, double> figures = new Dictionary<StatisticType, double>();
            if (used.Count > 0)
            {
                double pressureFactor = Settings.UnitOfPressure == UnitOfPressure.hPa ? HectopascalPerCmH2O : 1;
                figures.Add(StatisticType.AveragePressure, Math.Round(used.Average(d => d.AveragePressure) * pressureFactor, 1));
                figures.Add(StatisticType.Pressure90, Math.Round(used.Average(d => d.Pressure90) * pressureFactor, 1));
                figures.Add(StatisticType.AverageLeak, Math.Round(used.Average(d => d.AverageLeak), 1));
                figures.Add(StatisticType.AHI, Math.Round(used.Average(d => d.AHI), 1));
            }
            return figures;
        }

        public void Dispose()
        {
            Settings = null;
        }

        /// <summary>The window of up to 30 report days with the most compliant days, the earliest of equals.</summary>
        private void FindBest30inRange()
        {
            List<DateTime> reportDays = ReportDays;
            Best30inRangeNumberOfDays = Math.Min(30, reportDays.Count);
            HashSet<DateTime> compliant = new HashSet<DateTime>(Days.Where(IsCompliant).Select(d => d.Date));
            int best = -1;
            for (int i = 0; i + Best30inRangeNumberOfDays <= reportDays.Count && Best30inRangeNumberOfDays > 0; i++)
            {
                int count = reportDays.Skip(i).Take(Best30inRangeNumberOfDays).Count(compliant.Contains);
                if (count > best)
                {
                    best = count;
                    Best30inRangeStartDate = reportDays[i];
                    Best30inRangeEndDate = reportDays[i + Best30inRangeNumberOfDays - 1];
                }
            }
        }
    }

    public class SummaryStatistic : ISummaryStatistic
    {
        public double Value { get; set; }
    }

    /// <summary>The summary statistics of a report.</summary>
    public class SummaryStatsRetrieverLogic
    {
        private readonly TherapyDataReportLogic _logic;

        public SummaryStatsRetrieverLogic(TherapyDataReportLogic logic)
        {
            _logic = logic;
        }

        /// <summary>The compliance figures; none when the patient has no summarized days in view.</summary>
        public IDictionary<StatisticType, ISummaryStatistic> GetComplianceStats()
        {
            return _logic.Settings.View.Day.Count == 0 ? new Dictionary<StatisticType, ISummaryStatistic>()
                : ToStatistics(_logic.ComplianceFigures(_logic.Days, _logic.ReportDays.Count));
        }

        /// <summary>The clinical figures; InsufficientData when days are in view but none of the report's was used.</summary>
        public SummaryStatisticsStatus GetClinicalStatistics(out IDictionary<StatisticType, ISummaryStatistic> statistics)
        {
            statistics = ToStatistics(_logic.ClinicalFigures(_logic.Days));
            return statistics.Count == 0 && _logic.Settings.View.Day.Count > 0 ? SummaryStatisticsStatus.InsufficientData : SummaryStatisticsStatus.OK;
        }

        private static IDictionary<StatisticType, ISummaryStatistic> ToStatistics(Dictionary<StatisticType, double> figures)
        {
            return figures.ToDictionary(f => f.Key, f => (ISummaryStatistic)new SummaryStatistic { Value = f.Value });
        }
    }

    /// <summary>Therapy figures as comma-separated text: one row per day, or one for the report's days.</summary>
    public class CSVExport
    {
        public bool HasMultipleDataSources(TherapyDataReportLogic logic)
        {
            return logic.Days.Select(d => d.SerialNumber).Distinct().Count() > 1;
        }

        public string CreateExportFileName(string facilityPatientID, string firstName, string lastName)
        {
            return string.Join("_", new[] { lastName, firstName, facilityPatientID }.Where(s => !string.IsNullOrEmpty(s))) + ".csv";
        }

        /// <summary>A row for each day of the summarized data that is a report day.</summary>
        public List<TherapyCSVExport> GetDailyData(TherapyDataReportLogic logic, PatientSummarizedTherapyData pstd)
        {
            HashSet<DateTime> reportDays = new HashSet<DateTime>(logic.ReportDays);
            return pstd.Days.Where(d => reportDays.Contains(d.Date)).Select(d => Row(logic, d.Date, d.Date, new[] { d }, 1)).ToList();
        }

        public TherapyCSVExport GetAggregateData(TherapyDataReportLogic logic)
        {
            return Row(logic, logic.SelectionStartDate, logic.SelectionEndDate, logic.Days, logic.ReportDays.Count);
        }

        /// <summary>The column names; the compliant days' name carries the minimum hours.</summary>
        public string GetHeadersString(List<TherapyDataCSVExportColumnName> columnNames, int minimumHours)
        {
            return string.Join(",", columnNames.Select(c => c == TherapyDataCSVExportColumnName.DaysUsedOverMinimum
                ? "Days >= " + minimumHours + " hours" : c.ToString())) + "\r\n";
        }

        public string GetRowString(List<TherapyDataCSVExportColumnName> columnNames, TherapyCSVExport row)
        {
            return string.Join(",", columnNames.Select(c => row.Values.ContainsKey(c) ? row.Values[c] : string.Empty)) + "\r\n";
        }

        private static TherapyCSVExport Row(TherapyDataReportLogic logic, DateTime start, DateTime end, IList<SummarizedTherapyDay> days, int totalDays)
        {
            TherapyCSVExport row = new TherapyCSVExport();
            row.Values[TherapyDataCSVExportColumnName.StartDate] = start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            row.Values[TherapyDataCSVExportColumnName.EndDate] = end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            row.Values[TherapyDataCSVExportColumnName.SerialNumber] = string.Join(" ", days.Select(d => d.SerialNumber).Distinct());
            foreach (KeyValuePair<StatisticType, double> figure in logic.ComplianceFigures(days, totalDays).Concat(logic.ClinicalFigures(days)))
            {
                row.Values[(TherapyDataCSVExportColumnName)Enum.Parse(typeof(TherapyDataCSVExportColumnName), figure.Key.ToString())] =
                    figure.Value.ToString(CultureInfo.InvariantCulture);
            }
            return row;
        }
    }
}

namespace Zentevik.Obtedex.ActiveReports.Therapy.Usage
{
    /// <summary>The pattern of use of a report's days, and the days without data.</summary>
    public class UsageReportLogic
    {
        public UsageReportLogic(TherapyDataReportLogic logic)
        {
            Dictionary<DateTime, SummarizedTherapyDay> days = logic.Days.ToDictionary(d => d.Date);
            POUDays = logic.ReportDays.Where(days.ContainsKey).Select(d => new POUDay
            {
                Date = d,
                IsCompliant = logic.IsCompliant(days[d])
            }).ToList();
            DNKDays = logic.ReportDays.Where(d => !days.ContainsKey(d)).ToList();
        }

        public IList<POUDay> POUDays { get; private set; }
        public IList<DateTime> DNKDays { get; private set; }
    }
}
