using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using PTDC = Zentevik.Obtedex.TherapyDataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using System.Threading;
using Encore.Auditor;
using Encore.BL.Interface.Prescription;
using Encore.DAL.Interface;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Logger;
using Encore.Utilities;
using System.Reflection;



namespace Encore.BL.Facades
{
    using Encore.BL.ComplianceInformation;

    /// <summary>
    /// The PatientComplianceFacade facade is the primary access point for Processing Compliance and Trial feature functionalities
    /// </summary>
    public static class PatientComplianceFacade
    {
        #region Private Members
        /// <summary>
        /// Shared by every caller on every thread for the life of the process.
        /// </summary>
        private static ComplianceInfoManagement _cim = new ComplianceInfoManagement();

        /// <summary>
        /// Resolved once, when the type is first used. If the DI lookup throws here, every later
        /// use of the facade fails with a TypeInitializationException.
        /// </summary>
        private static IOfficeDataAccess _oda = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");
        
        private static IPatientDataAccess _pda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
        
        private static IDeviceDataAccess _dda = (IDeviceDataAccess)DIContext.GetObject("DeviceDataAccess");

        /// <summary>
        /// One instance per thread. LoadByPatientID fills state that Data then reads, so a shared
        /// instance would let one thread's load replace another's between the two calls. The null
        /// initializer runs once only; the getter creates the instance for every other thread.
        /// </summary>
        [ThreadStatic]
        private static IDeviceRxBO _deviceRxBO = null;

        private static IDeviceRxBO DeviceRxBO
        {
            get
            {
                // Created lazily on first use in each thread, because a ThreadStatic initializer
                // would only run for the first thread.
                if (_deviceRxBO == null)
                    _deviceRxBO = (IDeviceRxBO)DIContext.GetObject("DeviceRxBO");

                return _deviceRxBO;
            }
        }

        #endregion

        #region Processing Phone-in PICID (Zentevik Phone-In Compliance ID) Section

        /// <summary>
        /// Inserts the Phone-In Data after validation
        /// </summary>
        /// <param name="picid">Compliance Data from Phone-In</param>
        /// <returns>Validation result</returns>
        public static ValidationResults InsertAndValidatePhoneInData(PhoneInComplianceInteractionData picid)
        {
            // Checked before anything is inserted or audited. A refused caller leaves no data and
            // no audit entry.
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            ValidationResults results = _cim.InsertAndValidatePhoneInData(picid);

            //If the checksum is invalid, treat as a special case and override (add to DB by overriding validation results)
            if (results.Count() == 1 && results.ElementAt(0).Key == "PhoneInComplianceVR_ChecksumInvalid")
            {
                _cim.InsertPhoneInData(picid);
            }

            // Audit only for valid data or the lone-checksum case. This repeats the condition
            // above so that both cases are logged once.
            if (results.IsValid || (results.Count() == 1 && results.ElementAt(0).Key == "PhoneInComplianceVR_ChecksumInvalid"))
            {
                EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

                // Company 0 when the principal is not an EncoreIdentity, so the audit entry is
                // still written.
                int currentCompanyID = identity != null ? identity.CompanyId : 0;

                //Audit_1.93.003: Audit entry for phone-in. 
                AuditBL.LogAudit(UserAction.PhoneInComplianceDataReceived, currentCompanyID, _oda.GetOfficeIdByPersonId(picid.PatientID), 0, picid.PatientID, string.Empty);
            }

            return results;
        }

        /// <summary>
        /// Inserts the Phone-In Data Inspite of Validation Errors
        /// </summary>
        /// <param name="picid">Compliance Data from Phone-In</param>
        public static void InsertPhoneInData(PhoneInComplianceInteractionData picid)
        {
            // Stores the data without validating it, then always writes the phone-in audit entry.
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            _cim.InsertPhoneInData(picid);

            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            int currentCompanyID = identity != null ? identity.CompanyId : 0;

            //Audit_1.93.003: Audit entry for phone-in. 
            AuditBL.LogAudit(UserAction.PhoneInComplianceDataReceived, currentCompanyID, _oda.GetOfficeIdByPersonId(picid.PatientID), 0, picid.PatientID, string.Empty);
        }

        #endregion

        #region Processing Phone-in Verification Information Channel (PVIC - Zentevik Verification Information Channel)

        /// <summary>
        /// Processes the Phone-In Verification Information Channel data (PVIC)
        /// </summary>
        /// <param name="complianceVICidata">PVIC data</param>
        /// <returns>Validation results</returns>
        public static ValidationResults InsertAndValidateComplianceVICData(ComplianceVICInteractionData complianceVICidata)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            ValidationResults results = _cim.InsertAndValidateComplianceVICData(complianceVICidata);

            //If the checkcode is invalid, treat as a special case and override (add to DB by overriding validation results)
            if (results.Count() == 1 && results.ElementAt(0).Key == "ComplianceVICVR_CheckcodeInvalid")
            {
                //insert data
                _cim.InsertComplianceVICData(complianceVICidata);
            }

            // Audit for valid data or the lone check-code case only.
            if (results.IsValid || (results.Count() == 1 && results.ElementAt(0).Key == "ComplianceVICVR_CheckcodeInvalid"))
            {
                EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

                int currentCompanyID = identity != null ? identity.CompanyId : 0;

                //Audit_1.91.003: Audit entry for importing a Therapy File: PVIC data converted to synthesized 100% file. 
                AuditBL.LogAudit(UserAction.ImportSynthesized100PercentFileFromPVICDataReceived, currentCompanyID, _oda.GetOfficeIdByPersonId(complianceVICidata.PatientID), 0, complianceVICidata.PatientID, string.Empty);
            }

            return results;
        }

        /// <summary>
        /// Processes the Phone-In Verification Information Channel data (PVIC)
        /// </summary>
        /// <param name="complianceVICidata">PVIC data</param>
        public static void InsertComplianceVICData(ComplianceVICInteractionData complianceVICidata)
        {
            // Stores without validation and always writes the PVIC audit entry.
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            _cim.InsertComplianceVICData(complianceVICidata);

            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            int currentCompanyID = identity != null ? identity.CompanyId : 0;

            //Audit_1.91.003: Audit entry for importing a Therapy File: PVIC data converted to synthesized 100% file.
            AuditBL.LogAudit(UserAction.ImportSynthesized100PercentFileFromPVICDataReceived, currentCompanyID, _oda.GetOfficeIdByPersonId(complianceVICidata.PatientID), 0, complianceVICidata.PatientID, string.Empty);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Helper method for Phone-in and PVIC to get the last device serial number assigned to a patient
        /// </summary>
        /// <param name="patientId">Patient ID of the patient to lookup serial number</param>
        /// <returns>The serial number for the last device ever assigned to this patient. This method is also used to get
        /// the last device serial number by Patient for Phone-in and PVIC. Since PVIC ONLY works for x30-series, we only have
        /// to look up the x30-series tables to find the last device serial number assigned to the patient.</returns>
        public static string GetLastDeviceSNByPatientId(int patientId)
        {
            return _pda.GetLastDeviceSNByPatient(patientId);
        }
        #endregion

        #region Compliance Info Management Retrieval Methods

        public static MediaControllerStatus WhatMediaReadersArePresent(out List<MediaDescriptor> currentAvaliableMedia)
        {
            return _cim.WhatMediaReadersArePresent(out currentAvaliableMedia);
        }


        public static MediaControllerStatus IsMediaEmpty(MediaDescriptor mediaDescriptor, out bool isEmpty)
        {
            return _cim.IsMediaEmpty(mediaDescriptor, out isEmpty);
        }
        #endregion

        #region Compliance Info Management Modification Commands

        /// <summary>
        /// Calls the media controller to initialize media into historical mode
        /// </summary>
        /// <param name="mediaDescriptor">The descriptor with drive letter and media type included</param>
        /// <param name="deviceMediaClass">The device media class given the device returned by the media controller</param>
        /// <returns>A status dictating the success or failure state of the command</returns>
        public static MediaControllerStatus InitializeMedia(MediaDescriptor mediaDescriptor, DeviceMediaClass deviceMediaClass)
        {
            return _cim.InitializeMedia(mediaDescriptor, deviceMediaClass);
        }


        /// <summary>
        /// Calls the media controller to uninitialize media from historical mode
        /// </summary>
        /// <param name="mediaDescriptor">The descriptor with drive letter and media type included</param>
        /// <param name="deviceMediaClass">The device media class given the device returned by the media controller</param>
        /// <returns>A status dictating the success or failure state of the command</returns>
        public static MediaControllerStatus UninitializeMedia(MediaDescriptor mediaDescriptor, DeviceMediaClass deviceMediaClass)
        {
            return _cim.UninitializeMedia(mediaDescriptor, deviceMediaClass);
        }

        /// <summary>
        /// Calls the Media Controller to download therapy data from a side compliance slot device into a new interaction for the patient
        /// </summary>
        /// <param name="mediaDescriptor">The descriptor with drive letter and media type included</param>
        /// <param name="patientId">The patient id of the current patient</param>
        /// <param name="scus">Whether the upload was successfull and if not why</param>
        /// <returns>A media controller status to the success/failure of the call</returns>
        public static MediaControllerStatus DownloadTherapyData(MediaDescriptor mediaDescriptor, 
                                                                int patientId, 
                                                                out DeviceDataUploadStatus scus,
                                                                out int interactionId)
        {
            // Set by DownloadOptionalProperties when the call succeeds overall but some optional
            // property failed.
            bool propertiesFail = false;

            MediaControllerStatus propertiesCall = _cim.DownloadOptionalProperties(mediaDescriptor, patientId, ref propertiesFail);

            // Failures of the optional properties are only logged. The therapy download below runs
            // whatever their outcome, and callers never see these failures.
            if (propertiesCall != MediaControllerStatus.Success)
            {
                Log.LogError("Completely failed to read and upload the trial status", MethodBase.GetCurrentMethod().DeclaringType);
            }
            else if (propertiesFail)
            {
                Log.LogError("Error encountered while uploading the trial status.", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Its status alone decides the return value and whether the upload is audited.
            MediaControllerStatus call = _cim.DownloadTherapyData(mediaDescriptor, patientId, out scus, out interactionId);

            // Audit only a successful download. A failed download writes no audit entry.
            if (call == MediaControllerStatus.Success)
            {
                EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

                int currentCompanyID = 0;
                int currentUserID = 0;

                if (identity != null)
                {
                    currentCompanyID = identity.CompanyId;
                    currentUserID = identity.UserId;
                }

                // The audit entry is filed under the patient's office.
                int currentOfficeId = _oda.GetOfficeIdByPersonId(patientId);

                //Audit_1.96.003: Audit entry for uploading therapy data. 
                AuditBL.LogAudit(UserAction.UploadCompliance, currentCompanyID, currentOfficeId, 0, patientId, string.Empty);

            }

            return call;
        }

        /// <summary>
        /// Calls the media controller to erase an attached piece of media
        /// </summary>
        /// <param name="mediaDescriptor">The descriptor with drive letter and media type included</param>
        /// <returns>A status dictating the success or failure state of the command</returns>
        public static MediaControllerStatus Erase(MediaDescriptor mediaDescriptor)
        {
            return _cim.Erase(mediaDescriptor);
        }

        /// <summary>
        /// Calls the media controller to get the uuid for the current patient
        /// </summary>
        /// <param name="mediaDescriptor">The descriptor with drive letter and media type included</param>
        /// <param name="patientId">The patient id of the current patient</param>
        /// <returns>A status dictating the success or failure state of the command</returns>
        public static MediaControllerStatus WriteGuid(MediaDescriptor mediaDescriptor, int patientId)
        {
            return _cim.WritePatientGuid(mediaDescriptor, patientId);
        }

        #endregion

        #region Compliance Processing

        /// <summary>
        /// This methods retrieves device prescription date for the patient
        /// </summary>
        /// <param name="patientID">Patient ID to get the device rx date for</param>
        /// <returns>The device prescription date for the patient</returns>
        public static DateTime GetCurrentDevicePrescriptionDate(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Order matters: Data holds whatever the last LoadByPatientID on this thread loaded.
            DeviceRxBO.LoadByPatientID(patientID);
            return DeviceRxBO.Data.InteractionTime;
        }

        /// <summary>
        /// This method fetches local time zone being used by the patient.
        /// </summary>
        /// <param name="patientID">patient's ID</param>
        /// <returns>The EncoreTimeZone object for the patient</returns>
        public static EncoreTimeZone GetPatientTimeZone(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Looked up as the signed-in user. The patient must be visible to that user and have a
            // person with an office; otherwise this throws a NullReferenceException.
            Patient patient = _pda.GetPatientDetail(patientID, Thread.CurrentPrincipal.Identity.Name);
            Person person = patient.AssociatedPerson;
            return (person.PersonsOffice.TimeZone);
        }
        #endregion

        #region DeviceCompliance Setting Configuration

        /// <summary>
        /// Retrieves device description from database based on unit model
        /// </summary>
        /// <param name="unitModel">The unit model of the device</param>
        /// <returns>A string description of the device</returns>
        public static string GetDeviceDescriptionByUnitModel(string unitModel)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _dda.GetDeviceDescriptionByUnitModel(unitModel);
        }

        /// <summary>
        /// Retrieve a patient's UUID by its patient ID
        /// </summary>
        /// <param name="patientId">The ID of the patient to look up</param>
        /// <returns>The UUID value of the patient</returns>
        public static string GetPatientUUIDByPatientId(int patientId)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // A new PatientFacade per call, so its data access is resolved each time.
            return PatientFacade.Factory().GetPatientUUIDByPatientId(patientId);
        }
        #endregion


        #region Compliance 30/90
        /// <summary>
        /// Replacement for pkg_DataParser._SummarizeComplianceBestAnyDays
        /// </summary>
        public static Best30in90ReturnCode FindBest30in90DaysCompliance(int patientId, DateTime startLookDate, DateTime endLookDate,
            out DateTime? foundRangeStart, out DateTime? foundRangeEnd, out float compliancePercent, bool reportComplianceByBlowerTime)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The out values are set by the retriever; the facade only adds the authorization
            // check.
            return Encore.BL.DataParsing.SummarizedTherapyDataRetriever.FindBest30in90DaysCompliance(
                patientId, startLookDate, endLookDate, out foundRangeStart, out foundRangeEnd, 
                out compliancePercent, reportComplianceByBlowerTime);
        }

        /// <summary>
        /// Find the best 30 in 90 Cms compliance period if the current one, if any, fails
        /// </summary>
        /// <param name="patientId">The patient who we are finding compliance for</param>
        /// <param name="start">Out reference to the start date of the period to be checked. If a new period it is updated in this reference, else it is unchanged</param>
        /// <param name="end">Out reference to the end date of the period to be checked. If a new period it is updated in this reference, else it is unchanged</param>
        /// <param name="usage">Out reference to the usage days in the period</param>
        /// <returns>Has a new period been found</returns>
        public static bool FindCMSCompliancePeriod(int patientId, ref DateTime? start, ref DateTime? end, out bool usage)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // start and end are passed by reference. They change only when a new period is found,
            // which the return value reports.
            return Encore.BL.DataParsing.SummarizedTherapyDataRetriever.FindCMSCompliancePeriod(patientId, ref start, ref end, out usage);
        }

        /// <summary>
        /// UpdateBest30in90DaysCompliance
        /// </summary>
        public static void UpdateBest30in90DaysCompliance(int patientID, bool reportComplianceByBlowerTime)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.TherapyData"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // Recomputes and stores the best 30-in-90 result for the patient, using blower time
            // when the flag is set.
            Encore.BL.DataParsing.SummarizedTherapyDataRetriever.UpdateBest30in90DaysCompliance(patientID, reportComplianceByBlowerTime);
        }
        #endregion
    }
}
