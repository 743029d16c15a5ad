// Stand-in for the report settings and containers of the maker's report library (Zentevik.Obtedex.ActiveReports),
// which no package registry serves: what a therapy report is built from and what it hands back, written from
// Encore's callers.
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.ActiveReports.DataContainers
{
    /// <summary>The patient a report is about, as the report reads it.</summary>
    public interface IReportPatient
    {
        string FirstName { get; }
        string LastName { get; }
        string FacilityPatientID { get; }
        double PatientTimeZoneOffset { get; }
        int StartOfDayHour { get; }
    }

    /// <summary>The device a report's data came from.</summary>
    public class DeviceInfo
    {
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string DeviceFirmwareVersion { get; set; }
    }

    public enum UnitOfPressure
    {
        cmH2O = 0,
        hPa = 1
    }

    public enum LeakDisplayed
    {
        TotalLeak = 0,
        LargeLeak = 1
    }

    public enum UnitOfTemperature
    {
        Celsius = 0,
        Fahrenheit = 1
    }

    public enum PatientEnteredComplianceType
    {
        PhoneIn,
        VIC,
        VIC90
    }

    /// <summary>Compliance a patient reported (phone-in, VIC) over a period.</summary>
    public class PatientEnteredComplianceData
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public PatientEnteredComplianceType ComplianceType { get; set; }
    }

    /// <summary>The periodic channels of a day (waveforms).</summary>
    public enum PeriodicChannelTypes
    {
        Flow = 0,
        SPO2 = 2
    }

    /// <summary>A day of the pattern of use: the hours of use and whether they reach the minimum.</summary>
    public class POUDay
    {
        public DateTime Date { get; set; }
        public bool IsCompliant { get; set; }
    }

    public enum SummaryStatisticsStatus
    {
        OK = 1,
        NeverCalculated = 2,
        InsufficientData = 3,
        Exception = 4
    }

    public enum StatisticType
    {
        TotalDays,
        DaysWithDeviceUsage,
        DaysUsedOverMinimum,
        PercentDaysOverMinimum,
        AverageUsageHours,
        AveragePressure,
        Pressure90,
        AverageLeak,
        AHI
    }

    /// <summary>A figure of a report's summary statistics.</summary>
    public interface ISummaryStatistic
    {
        double Value { get; }
    }

    /// <summary>The columns of a therapy CSV export: the statistics' names and the row's dates and device.</summary>
    public enum TherapyDataCSVExportColumnName
    {
        StartDate,
        EndDate,
        SerialNumber,
        TotalDays,
        DaysWithDeviceUsage,
        DaysUsedOverMinimum,
        PercentDaysOverMinimum,
        AverageUsageHours,
        AveragePressure,
        Pressure90,
        AverageLeak,
        AHI
    }

    /// <summary>A row of a therapy CSV export: its text by column.</summary>
    public class TherapyCSVExport
    {
        public Dictionary<TherapyDataCSVExportColumnName, string> Values { get; } = new Dictionary<TherapyDataCSVExportColumnName, string>();
    }

    /// <summary>What a therapy report is built from.</summary>
    public class TherapyReportSettings
    {
        public string SoftwareVersion { get; set; }
        public IReportPatient Patient { get; set; }
        public DeviceInfo DeviceData { get; set; } = new DeviceInfo();
        public PatientSummarizedTherapyDataView View { get; set; } = new PatientSummarizedTherapyDataView();
        public PatientTherapyDeviceData PTD { get; set; }
        public int MinimumComplianceHours { get; set; } = 4;
        public bool ReportComplianceByBlowertime { get; set; }
        public bool IsPatientStuckInAutoTrial { get; set; }
        public bool IsOfficeInternational { get; set; }
        public bool UseNHSNumber { get; set; }
        public int MaxDisplayDays { get; set; } = 7;
        public UnitOfPressure UnitOfPressure { get; set; }
        public LeakDisplayed LeakDisplayed { get; set; }
        public UnitOfTemperature UnitOfTemperature { get; set; }

        /// <summary>The selected days; unset, the view's range.</summary>
        public DateTime SelectionStart { get; set; }
        public DateTime SelectionEnd { get; set; }

        /// <summary>Days left out of the report's figures.</summary>
        public List<DateTime> InactiveDays { get; set; } = new List<DateTime>();

        /// <summary>Days the user excluded (shown as such even when included).</summary>
        public List<DateTime> ExcludedDays { get; set; } = new List<DateTime>();
        public List<PatientEnteredComplianceData> PatientEnteredCompliance { get; set; } = new List<PatientEnteredComplianceData>();
    }

    /// <summary>Settings a caller gives for a report built from data it already holds; unset values keep the defaults.</summary>
    public class TherapyDataReportParameters
    {
        public IReportPatient PatientDemographics { get; set; }
        public int? MaxDetailDays { get; set; }
        public float? MinimumComplianceHours { get; set; }
        public bool? ReportComplianceByBlowerTime { get; set; }
        public bool? IsPatientStuckInAutoIQTrial { get; set; }
        public bool? IsOfficeInternational { get; set; }
        public LeakDisplayed LeakDisplayed { get; set; }
        public UnitOfPressure UnitOfPressure { get; set; }
        public UnitOfTemperature UnitOfTemperature { get; set; }
    }
}
