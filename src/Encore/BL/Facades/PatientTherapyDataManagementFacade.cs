/*
 * Guards each therapy-data request from outer layers with a permission check, then hands the
 * request to a lower facade, a data access object or a report facade. Each public method except
 * MapDeviceDataToDevice starts with a SecurityFacade.IsAuthorized call. Read methods use
 * "PatientDetail.TherapyData", day inclusion changes use
 * "PatientDetail.TherapyData.IncludeExclude", and download listing and reassignment use
 * "Patient.TherapyData.ReassignTherapyDownload". Methods that change data write audit entries
 * after the change returns, taking company and user from the thread's current principal. Three
 * helper facades live in static fields shared by every call, while office, report and device
 * lookups build a new object per call.
 */
namespace Encore.BL.Facades
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Exception = System.Exception;

    using Auditor;
    using DI;
    using Utilities;
    using Exception;
    using BL.Entity;
    using TherapyData;
    using DataContainers;
    using DataContainers.Prescription;
    using EDI.DataContainers;
    using ComplianceInformation;
    using DAL.Interface;
    using DataContainers.Security;
    using Logger;

    using CommonDataContainers = Zentevik.Obtedex.TherapyDataContainers.Base;
    using Zentevik.Obtedex.TherapyDataContainers.PSTD;
    using Zentevik.Obtedex.TherapyParsing.Main;
    using Zentevik.Obtedex.ActiveReports.DataContainers;

    /// <summary>
    /// This facade is responsible for handling all PatientTherapyData
    /// management requests coming from the external layers.
    /// </summary>
    public static class PatientTherapyDataManagementFacade
    {
        /// <summary>
        /// These three facades are created once, when the class is first initialized, and then
        /// shared by every caller and thread. If any Factory call throws here, it surfaces as a
        /// TypeInitializationException on first use of any member of this class.
        /// </summary>
        private static AppConfigFacade _appConfigFacade = AppConfigFacade.Factory();
        private static PatientFacade _patientFacade = PatientFacade.Factory();
        private static PatientTherapyDataFacade _patientTherapyDataFacade = PatientTherapyDataFacade.Factory();

        /// <summary>
        /// FindBest30in90DaysCompliance
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="startLookDate"></param>
        /// <param name="endLookDate"></param>
        /// <param name="foundRangeStart"></param>
        /// <param name="foundRangeEnd"></param>
        /// <param name="compliancePercent"></param>
        /// <param name="reportComplianceByBlowerTime"></param>
        /// <returns></returns>
        public static Best30in90ReturnCode FindBest30in90DaysCompliance(
                        int patientId,
                        DateTime startLookDate,
                        DateTime endLookDate,
                        ref DateTime? foundRangeStart,
                        ref DateTime? foundRangeEnd,
                        ref float compliancePercent,
                        bool reportComplianceByBlowerTime)
        {
            // Rejects the caller before any work is done. An unauthorized user gets a
            // SecurityException naming the user and this class, because
            // GetCurrentMethod().DeclaringType resolves to PatientTherapyDataManagementFacade. The
            // same check and message format open the other guarded methods below; only the
            // permission key varies.
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // The ref parameters are passed on as out arguments, so the callee must assign all
            // three and cannot read what the caller put in them. Whatever foundRangeStart,
            // foundRangeEnd and compliancePercent held on entry is overwritten; a caller's preset
            // 0f percent, for example, is replaced. The return code passes back unchanged.
            return PatientComplianceFacade.FindBest30in90DaysCompliance(patientId,
                                             startLookDate,
                                             endLookDate,
                                             out foundRangeStart,
                                             out foundRangeEnd,
                                             out compliancePercent,
                                             reportComplianceByBlowerTime);
        }


        /// <summary>
        /// FindCMSCompliancePeriod
        /// </summary>
        /// <param name="patientId"></param> 
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="usage"></param>
        /// <returns></returns>
        public static bool FindCMSCompliancePeriod(
                int patientId,
                ref DateTime? start, 
                ref DateTime? end, 
                out bool usage)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Here start and end stay ref, unlike the best-30-in-90 search, so the callee receives
            // the caller's values and may read them as well as replace them. usage is out, so it
            // is assigned on every normal return.
            return PatientComplianceFacade.FindCMSCompliancePeriod(patientId, ref start, ref end, out usage);
        }

        /// <summary>
        /// GetPatientStartOfDayHour
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static int GetPatientStartOfDayHour(int patientId)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientFacade.GetPatientStartOfDayHour(patientId);
        }

        /// <summary>
        /// GetLastComplianceDate
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static DateTime? GetLastComplianceDate(int patientId)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientTherapyDataFacade.GetLastComplianceDate(patientId);
        }

        /// <summary>
        /// GetFirstComplianceDate
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static DateTime? GetFirstComplianceDate(int patientId)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientTherapyDataFacade.GetFirstComplianceDateByPatient(patientId);
        }


        /// <summary>
        /// GetPhoneInComplianceData
        /// </summary> 
        /// <param name="patientId"></param> 
        /// <returns></returns>
        public static PhoneInComplianceInteractionData GetPhoneInComplianceData(
                int patientId 
            )
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientTherapyDataFacade.GetPhoneInData(patientId);
        }

        /// <summary>
        /// GetComplianceVICData
        /// </summary> 
        /// <param name="patientId"></param> 
        /// <returns></returns>
        public static ComplianceVICInteractionData GetComplianceVICData(
                int patientId
            )
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientTherapyDataFacade.GetComplianceVICDataByPatient(patientId);
        }


        /// <summary>
        /// GetPOUDays
        /// </summary> 
        /// <param name="patientId"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <param name="includeInactiveDays"></param>
        /// <param name="minTherapyHours"></param>
        /// <returns></returns>
        public static IList<POUDay> GetPOUDays(
                int patientId,
                DateTime startLoc,
                DateTime endLoc,
                bool includeInactiveDays,
                int minTherapyHours)
        {

            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // A new report facade is built per call for this patient and local date range.
            // includeInactiveDays and minTherapyHours pass through as given, and the final
            // argument is fixed at 0 for this query.
            TherapyDataReportFacade trf = TherapyDataReportFacade.Factory(
                                             patientId,
                                             startLoc,
                                             endLoc,
                                             includeInactiveDays,
                                             minTherapyHours,
                                             0);
            return trf.GetPOUDays();
        }



        /// <summary>
        /// Exclude Therapy data for the specified dates for a patient.
        /// </summary>
        /// <param name="patientId">The patient id for which dates are to be excluded</param>
        /// <param name="dates">List of dates to exclude</param>
        /// <returns>none</returns>
        public static void ExcludeDays(int patientId, IList<DateTime> dates)
        {
            // Changing which days count uses a separate key from the read methods, so holding read
            // access alone still leads to the SecurityException here.
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData.IncludeExclude"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // The exclusion is stored first. If it throws, the office lookup and audit entry below
            // never run, so an audit record exists only for a change call that returned.
            _patientTherapyDataFacade.ExcludeDays(patientId, dates);

            // The audit entry is filed under the patient's office, whereas ReassignTherapyDownload
            // uses the acting user's office.
            int officeId = PatientManagementFacade.GetOfficeIDFromPatient(patientId);
            // Requires the current principal to carry an EncoreIdentity, because the as-cast
            // yields null for any other identity type and CompanyId is read from it below.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            // Exclusion and inclusion both log the same PatientDataExclusionChanged action with an
            // empty detail string, and no dates are passed to the audit call. The entry therefore
            // records that the patient's day set changed, not which dates changed or in which
            // direction.
            AuditBL.LogAudit(UserAction.PatientDataExclusionChanged, identity.CompanyId, officeId, 0, patientId, String.Empty);
        }

        /// <summary>
        ///  Include Therapy data for the specified dates for a patient.
        /// </summary>
        /// <param name="patientId">The patient id for which dates are to be included</param>
        /// <param name="dates">List of dates to include</param>
        /// <returns>none</returns>
        public static void IncludeDays(int patientId, IList<DateTime> dates)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData.IncludeExclude"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // This mirrors ExcludeDays: the change is stored before the audit, and the audit
            // action is the one ExcludeDays writes.
            _patientTherapyDataFacade.IncludeDays(patientId, dates);

            int officeId = PatientManagementFacade.GetOfficeIDFromPatient(patientId);
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            AuditBL.LogAudit(UserAction.PatientDataExclusionChanged, identity.CompanyId, officeId, 0, patientId, String.Empty);

        }

        /// <summary>
        ///  Include/Exclude Therapy data for the specified dates for a patient.
        /// </summary>
        /// <param name="patientId">The patient id for which dates are to be included.</param>
        /// <param name="includedDates">List of dates to include.</param>
        /// <param name="excludedDates">List of dates to exclude.</param>
        /// <returns>none</returns>
        public static void IncludeExcludeDays(
            int patientId,
            IList<DateTime> includedDates,
            IList<DateTime> excludedDates)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData.IncludeExclude"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Inclusions are applied before exclusions, as two separate calls. If the exclude call
            // throws, the include call has already returned and no audit entry is written.
            _patientTherapyDataFacade.IncludeDays(patientId, includedDates);
            _patientTherapyDataFacade.ExcludeDays(patientId, excludedDates); 

            int officeId = PatientManagementFacade.GetOfficeIDFromPatient(patientId);
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            // A single audit entry covers both lists, so a combined change logs once, where
            // separate IncludeDays and ExcludeDays calls would log twice.
            AuditBL.LogAudit(UserAction.PatientDataExclusionChanged, identity.CompanyId, officeId, 0, patientId, String.Empty);
        }

        /// <summary>
        /// GetAvailableTherapyData
        /// </summary> 
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static IList<TherapyData> GetAvailableTherapyData(int patientId)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientTherapyDataFacade.GetAvailableTherapyData(patientId);
        }

        /// <summary>
        ///  Method to GetTimeZoneOffsetByUser
        /// </summary> 
        /// <returns>Double as TimeZoneOffset</returns>
        public static double GetTimeZoneOffsetByUser()
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // The offset is looked up by the principal's Name string, the same value used in the
            // SecurityException message, rather than by EncoreIdentity.UserId.
            string currentUser = Thread.CurrentPrincipal.Identity.Name;
            var officeFacade = OfficeFacade.Factory();
            return officeFacade.GetTzOffsetByUser(currentUser).TimeZoneOffset;
        }

        /// <summary>
        ///  Method to GetTimeZoneOffsetByPatient
        /// </summary> 
        /// <param name="patientId">Patient Id for which time offset required.</param>
        /// <returns>Double as TimeZoneOffset</returns>
        public static double GetTimeZoneOffsetByPatient(int patientId)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // This lookup is keyed by patient id, so its result can differ from
            // GetTimeZoneOffsetByUser for the same caller.
            var officeFacade = OfficeFacade.Factory();
            return officeFacade.GetTzOffsetByPatient(patientId).TimeZoneOffset;
        }


        /// <summary>
        /// Only a permission check sits in front of the conversion: utcDateTime and tzoffset go
        /// unchanged to Utility.ToLocalTime, so tzoffset must be in whatever unit that helper
        /// expects.
        /// </summary>
        public static DateTime ConvertToLocalTime(DateTime utcDateTime, double tzoffset)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return Utilities.Utility.ToLocalTime(utcDateTime, tzoffset);
        }

        /// <summary>
        ///  Method to GetComplianceDownloads
        /// </summary> 
        /// <param name="patientId">Patient Id for which compliance downloads are required.</param>
        /// <returns>IList<TherapyData></returns>
        public static IList<TherapyData> GetComplianceDownloads(int patientId)
        {
            // Listing downloads requires the reassignment key rather than the read key, so only
            // users allowed to reassign can see the candidate downloads.
            if (!Facades.SecurityFacade.IsAuthorized("Patient.TherapyData.ReassignTherapyDownload"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            } 
            return _patientTherapyDataFacade.GetComplianceDownloads(patientId);
        }


        /// <summary>
        /// Method to ReassignTherapyDownload
        /// </summary>
        /// <param name="toPatientId">Patient Id to which interaction should be reassigned</param>
        /// <param name="fromPatientId">Patient Id from which interaction should be reassigned</param>
        /// <param name="interactionId">Id of the interaction to reassign</param>
        /// <param name="unlocalizedInteractionDate"></param>
        /// <returns></returns>
        public static void ReassignTherapyDownload(int toPatientId, int fromPatientId, int interactionId, DateTime unlocalizedInteractionDate)
        {
            if (!Facades.SecurityFacade.IsAuthorized("Patient.TherapyData.ReassignTherapyDownload"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // A new ComplianceInfoManagement does the reassignment on each call. The unlocalized
            // interaction date is passed as received, with no time zone conversion in this method.
            ComplianceInfoManagement complianceInfoManagement = new ComplianceInfoManagement();
            complianceInfoManagement.ReassignPatientDownloadCompliance(toPatientId, fromPatientId, interactionId, unlocalizedInteractionDate);

            // Needs an EncoreIdentity for both the user id used to find the office and the company
            // id written on every audit entry.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            // The acting user's office is found once and reused for all four entries; neither
            // patient's office is used here.
            int userOfficeId = OfficeManagementFacade.GetOfficeIdByUserId(identity.UserId);
            // Four entries are written in order. The first two record reassignment into the target
            // patient and out of the source patient, each carrying the interaction id as text.
            // Then one ComplianceCalculationUpdated entry is written for each patient, with empty
            // detail. Moving interaction 42 from patient 7 to patient 9 logs "42" against 9, "42"
            // against 7, then recalculation entries for 9 and then 7.
            AuditBL.LogAudit(UserAction.ReassignPatientDownload, identity.CompanyId, userOfficeId, 0,
                toPatientId, interactionId.ToString());
            AuditBL.LogAudit(UserAction.ReassignedOutPatientDownload, identity.CompanyId, userOfficeId, 0,
                fromPatientId, interactionId.ToString());
            AuditBL.LogAudit(UserAction.ComplianceCalculationUpdated, identity.CompanyId, userOfficeId, 0,
                toPatientId, String.Empty);
            AuditBL.LogAudit(UserAction.ComplianceCalculationUpdated, identity.CompanyId, userOfficeId, 0,
                fromPatientId, String.Empty);
        }

        /// <summary>
        /// GetPatientEDIStatus
        /// </summary>
        /// <param name="patientId">patientId</param>
        /// <returns>EDIJobStatus</returns>
        public static EDIJobStatus GetPatientEDIStatus(int patientId)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientFacade.GetEDIStatusByPatientID(patientId);
        }

        /// <summary>
        /// GetWaveFormDataDays
        /// </summary> 
        /// <param name="patientId"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public static IList<DateTime> GetWaveFormDataDays(
                int patientId,
                DateTime startLoc,
                DateTime endLoc)
        {

            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Uses the three-argument factory overload, passing only the patient and the local
            // date range, unlike GetPOUDays.
            TherapyDataReportFacade trf = TherapyDataReportFacade.Factory(
                                             patientId,
                                             startLoc,
                                             endLoc);
            return trf.GetWaveFormDataDays();
        }

        /// <summary>
        /// GetOximetryDataDays
        /// </summary> 
        /// <param name="patientId"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public static IList<DateTime> GetOximetryDataDays(
                int patientId,
                DateTime startLoc,
                DateTime endLoc)
        {

            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            TherapyDataReportFacade trf = TherapyDataReportFacade.Factory(
                                             patientId,
                                             startLoc,
                                             endLoc);
            return trf.GetOximetryDataDays();
        }

        /// <summary>
        /// GetDeviceTypeAndModel
        /// </summary> 
        /// <param name="interactionID"></param>
        /// <returns></returns>
        public static DeviceInfo GetDeviceTypeAndModel(int interactionID)
        {
            if (!Facades.SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // The data access object is resolved by name from the DI container on every call and
            // cast to ITherapyDeviceDataAccess. A registration of another type throws
            // InvalidCastException here.
            ITherapyDeviceDataAccess therapyDeviceDataAccess = (ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess");
            var deviceData = therapyDeviceDataAccess.GetDeviceModel(interactionID);
            return MapDeviceDataToDevice(deviceData);
        }

        /// <summary>
        /// Unlike the other public methods it performs no permission check and only maps data. It
        /// copies four fields, with Description becoming DeviceName, and reads deviceData directly,
        /// so a null argument throws NullReferenceException.
        /// </summary>
        public static DeviceInfo MapDeviceDataToDevice(DeviceData deviceData)
        {

            return new DeviceInfo()
            {
                DeviceName = deviceData.Description,
                DeviceModel = deviceData.Model,
                DeviceSerialNumber = deviceData.SerialNumber,
                DeviceFirmwareVersion = deviceData.DeviceFirmwareVersion
            };

        }
    }
}
