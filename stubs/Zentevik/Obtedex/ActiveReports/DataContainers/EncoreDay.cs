// Stand-in for the day value of the maker's report library (Zentevik.Obtedex.ActiveReports), which no package
// registry serves: a calendar day, written from Encore's callers.
using System;

namespace Zentevik.Obtedex.ActiveReports.DataContainers
{
    /// <summary>
    /// A calendar day (the time of day left out).
    /// </summary>
    public class EncoreDay
    {
        public EncoreDay(DateTime day)
        {
            Date = day.Date;
        }

        public DateTime Date { get; private set; }
    }
}
