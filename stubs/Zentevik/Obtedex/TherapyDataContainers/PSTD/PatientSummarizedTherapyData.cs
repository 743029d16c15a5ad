// Stand-in for the patient summarized therapy data (PSTD) container of the maker's therapy-data library
// (Zentevik.Obtedex), which no package registry serves: a patient's therapy per day, written from Encore's callers.
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// A patient's therapy summarized per therapy day.
    /// </summary>
    public class PatientSummarizedTherapyData
    {
        public List<SummarizedTherapyDay> Days { get; set; } = new List<SummarizedTherapyDay>();
    }
}
