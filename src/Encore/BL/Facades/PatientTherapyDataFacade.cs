using System;
using System.Collections.Generic;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;

namespace Encore.BL.Facades
{
    /// <summary>
    /// The business object of a patient's therapy data: compliance dates and figures, excluded days and downloads.
    /// </summary>
    public class PatientTherapyDataFacade
    {
        private readonly ITherapyDataAccess _therapyDataAccess = (ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess");

        public static PatientTherapyDataFacade Factory()
        {
            return new PatientTherapyDataFacade();
        }

        public DateTime? GetFirstComplianceDateByPatient(int patientId)
        {
            return _therapyDataAccess.GetComplianceDate(patientId, false);
        }

        public DateTime? GetLastComplianceDate(int patientId)
        {
            return _therapyDataAccess.GetComplianceDate(patientId, true);
        }

        public PhoneInComplianceInteractionData GetPhoneInData(int patientId)
        {
            return _therapyDataAccess.GetLatestPhoneInData(patientId);
        }

        public ComplianceVICInteractionData GetComplianceVICDataByPatient(int patientId)
        {
            return _therapyDataAccess.GetLatestComplianceVICData(patientId);
        }

        /// <summary>The last 90 days of the patient's latest VIC data; null when there is none.</summary>
        public ComplianceVIC90InteractionData GetComplianceVIC90DataLatestByPatient(int patientId)
        {
            ComplianceVICInteractionData vic = _therapyDataAccess.GetLatestComplianceVICData(patientId);
            if (vic == null)
            {
                return null;
            }
            DateTime end = vic.StartDateFromDevice.AddDays(vic.DailyUsageMinutes.Length);
            return new ComplianceVIC90InteractionData
            {
                InteractionTime = vic.InteractionTime,
                StartDate = end.AddDays(-Math.Min(90, vic.DailyUsageMinutes.Length)),
                EndDate = end
            };
        }

        /// <summary>The days the user excluded from the patient's compliance.</summary>
        public IList<DateTime> GetInactiveDaysByPatient(int patientId)
        {
            return _therapyDataAccess.GetExcludedDays(patientId);
        }

        /// <summary>Leaves the days out of the patient's reports.</summary>
        public void ExcludeDays(int patientId, IList<DateTime> dates)
        {
            _therapyDataAccess.SetDaysExcluded(patientId, dates ?? new List<DateTime>(), true);
        }

        /// <summary>Puts excluded days back into the patient's reports.</summary>
        public void IncludeDays(int patientId, IList<DateTime> dates)
        {
            _therapyDataAccess.SetDaysExcluded(patientId, dates ?? new List<DateTime>(), false);
        }

        /// <summary>The patient's downloads with therapy sessions.</summary>
        public IList<Encore.BL.TherapyData.TherapyData> GetAvailableTherapyData(int patientId)
        {
            return _therapyDataAccess.GetTherapyDataInteractions(patientId, false);
        }

        /// <summary>The patient's downloads that carry compliance: device downloads, phone-ins and VIC data.</summary>
        public IList<Encore.BL.TherapyData.TherapyData> GetComplianceDownloads(int patientId)
        {
            return _therapyDataAccess.GetTherapyDataInteractions(patientId, true);
        }
    }
}
