using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.DataParsing;
using Encore.DAL.Interface;
using Encore.DI;
using Zentevik.Obtedex.ActiveReports.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.BL.Summarization.PTD.View
{
    /// <summary>
    /// Builds views over a patient's therapy days, leaving out the inactive days given.
    /// </summary>
    public static class PatientSummarizedTherapyDataViewing
    {
        /// <summary>The stored therapy days between the days; false when there are none.</summary>
        public static bool View(int patientId, EncoreDay start, EncoreDay end, List<DateTime> inactiveDays, out PatientSummarizedTherapyDataView view)
        {
            view = Build(((ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess")).GetSummaries(patientId, start.Date, end.Date), inactiveDays);
            view.RangeStart = start.Date;
            view.RangeEnd = end.Date;
            return view.Day.Count > 0;
        }

        /// <summary>The therapy days of one interaction's nights; false when there are none.</summary>
        public static bool View(int patientId, int interactionId, List<DateTime> inactiveDays, out PatientSummarizedTherapyDataView view)
        {
            PatientSummarizedTherapyData pstd;
            DataStore.GetPSTDForInteractionID(patientId, interactionId, out pstd);
            return View(patientId, pstd ?? new PatientSummarizedTherapyData(), inactiveDays, out view);
        }

        /// <summary>The therapy days of summarized data given; false when there are none.</summary>
        public static bool View(int patientId, PatientSummarizedTherapyData summarizedTherapyData, List<DateTime> inactiveDays, out PatientSummarizedTherapyDataView view)
        {
            view = Build(summarizedTherapyData.Days, inactiveDays);
            view.RangeStart = view.DataStartDate;
            view.RangeEnd = view.DataEndDate;
            return view.Day.Count > 0;
        }

        private static PatientSummarizedTherapyDataView Build(IEnumerable<SummarizedTherapyDay> days, List<DateTime> inactiveDays)
        {
            HashSet<DateTime> inactive = new HashSet<DateTime>((inactiveDays ?? new List<DateTime>()).Select(d => d.Date));
            return new PatientSummarizedTherapyDataView
            {
                Day = days.Where(d => !inactive.Contains(d.Date)).OrderBy(d => d.Date).ToList()
            };
        }
    }
}
