using System;
using System.Collections.Generic;
using Encore.BL.Summarization.PTD.View;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.ActiveReports.DataContainers;

namespace Encore.BL.Facades
{
    /// <summary>
    /// Static pass-through to PatientSummarizedTherapyDataViewing; no permission check is made
    /// here.
    /// </summary>
    public static class PatientSummarizedTherapyDataViewFacade
    {
        /// <summary>
        /// This method generates a patient summarized therapy data view based on a patiend id and
        /// a given start and end day.
        /// </summary>
        /// <param name="patientId">patient id</param>
        /// <param name="start">start</param>
        /// <param name="end">end</param>
        /// <param name="inactiveDays">A list of inactive days</param>
        /// <param name="view">Returns out the view</param>
        /// <returns>True if the generation was succesfull, otherwise false</returns>
        public static bool View(int patientId, EncoreDay start, EncoreDay end, List<DateTime> inactiveDays, out PatientSummarizedTherapyDataView view)
        {
            // The returned bool is the success flag. view holds whatever the viewer assigned, so
            // check the result before using it.
            return PatientSummarizedTherapyDataViewing.View(patientId, start, end, inactiveDays, out view);
        }

        /// <summary>
        /// This method generates a patient summarized therapy data view based on a patiend id and
        /// all therapy nights existing within a given interaction.
        /// </summary>
        /// <param name="patientId">patient id</param>
        /// <param name="interactionId">interaction id</param>
        /// <param name="inactiveDays">A list of inactive days</param>
        /// <param name="view">Returns out the view</param>
        /// <returns>True if the generation was succesfull, otherwise false</returns>
        public static bool View(int patientId, int interactionId, List<DateTime> inactiveDays, out PatientSummarizedTherapyDataView view)
        {
            // This overload takes the nights from the given interaction rather than an explicit
            // start and end day. The same success flag and out view rules apply.
            return PatientSummarizedTherapyDataViewing.View(patientId, interactionId, inactiveDays, out view);
        }
    }
}
