// Stand-in for the summarized-therapy view of the maker's report library (Zentevik.Obtedex.ActiveReports), which
// no package registry serves: the therapy days a report covers, written from Encore's callers.
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.ActiveReports.DataContainers
{
    /// <summary>
    /// A patient's therapy days between two dates: the days with data, the inactive days left out of them,
    /// and the first and last day with data.
    /// </summary>
    public class PatientSummarizedTherapyDataView
    {
        public DateTime RangeStart { get; set; }
        public DateTime RangeEnd { get; set; }
        public List<SummarizedTherapyDay> Day { get; set; } = new List<SummarizedTherapyDay>();

        /// <summary>The first day with data; the range's start when there is none.</summary>
        public DateTime DataStartDate
        {
            get { return Day.Count > 0 ? Day[0].Date : RangeStart; }
        }

        /// <summary>The last day with data; the range's end when there is none.</summary>
        public DateTime DataEndDate
        {
            get { return Day.Count > 0 ? Day[Day.Count - 1].Date : RangeEnd; }
        }
    }
}
