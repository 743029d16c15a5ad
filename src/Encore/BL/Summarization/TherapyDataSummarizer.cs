/*
 * Sessions are grouped into therapy days, and each day is turned into one SummarizedTherapyDay.
 * Its totals, usage-weighted averages, event rate and waveform flags all come from that day's
 * sessions only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.BL.Summarization
{
    /// <summary>
    /// Summarizes therapy sessions per therapy day. A session belongs to the day on which it started in the
    /// patient's time zone, counting days from the patient's start-of-day hour.
    /// </summary>
    public static class TherapyDataSummarizer
    {
        /// <summary>The therapy days of the sessions, in date order.</summary>
        public static List<SummarizedTherapyDay> Summarize(IEnumerable<TherapySession> sessions, int startOfDayHour, double timeZoneOffsetHours, string serialNumber)
        {
            // Shifting by the offset less the start-of-day hour moves each day boundary to
            // midnight before Date is taken. For example, a 01:00 UTC start with offset -5 and
            // hour 12 shifts by -17 hours to 08:00 the day before, so it counts for that earlier
            // day.
            return sessions
                .GroupBy(s => s.Start.AddHours(timeZoneOffsetHours - startOfDayHour).Date)
                .OrderBy(g => g.Key)
                .Select(day =>
                {
                    double usageHours = day.Sum(s => s.UsageMinutes) / 60.0;
                    // Each session's value is weighted by its usage minutes and divided by the
                    // day's total minutes. For example, 60 minutes at 10 and 180 at 14 give
                    // (600+2520)/240 = 13. A day with no usage falls back to the plain session
                    // mean, which avoids dividing by zero.
                    Func<Func<TherapySession, double>, double> weighted = value => usageHours > 0
                        ? day.Sum(s => value(s) * s.UsageMinutes) / (usageHours * 60) : day.Average(value);
                    // AHI is apneas plus hypopneas per usage hour, or 0 without usage. The
                    // oximetry channel sets HasOximetry, and any other channel sets HasWaveform.
                    return new SummarizedTherapyDay
                    {
                        Date = day.Key,
                        UsageHours = usageHours,
                        BlowerHours = day.Sum(s => s.BlowerMinutes) / 60.0,
                        AveragePressure = weighted(s => s.AveragePressure),
                        Pressure90 = weighted(s => s.Pressure90),
                        AverageLeak = weighted(s => s.AverageLeak),
                        AHI = usageHours > 0 ? day.Sum(s => s.ApneaCount + s.HypopneaCount) / usageHours : 0,
                        SessionCount = day.Count(),
                        HasWaveform = day.Any(s => s.Waveforms.Any(w => w.Name != WaveformChannel.OximetryChannel)),
                        HasOximetry = day.Any(s => s.Waveforms.Any(w => w.Name == WaveformChannel.OximetryChannel)),
                        SerialNumber = serialNumber
                    };
                }).ToList();
        }
    }
}
