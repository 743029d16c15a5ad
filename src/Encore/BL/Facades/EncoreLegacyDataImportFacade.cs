/*
 * Exposes legacy data import operations as static methods guarded by one permission: entity
 * mappings, EDI job sets and jobs, compliance import jobs, patient import work and upload
 * scheduling. Every public method first asks SecurityFacade whether the current user holds the
 * EncoreLegacyDataImport right. If not, it throws SecurityException naming this class. Most
 * methods then forward to one shared BulkImportFacade, adding the current user's company ID or the
 * thread principal's name where the call needs them. Patient import work goes to a new
 * EncoreLegacyDataImport, and upload reservations go to an UploadScheduleManager obtained from its
 * factory on each call.
 */
using Encore.BulkImport;
using Compression;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml;
using Encore.Exception;
using RI.Encore.Web.Containers.ScheduleMgmt;
using UploadScheduleManager = Encore.BL.ScheduleMgmt.UploadScheduleManager;

namespace Encore.BL.Facades
{
    public static class EncoreLegacyDataImportFacade
    {
        #region Encore Legacy Data Import (HME BulkImport)

        /// <summary>
        /// Permission name checked by every public method here, so changing it changes who can
        /// reach the whole import surface at once.
        /// </summary>
        const string encoreLegacyDataImport = "EncoreLegacyDataImport";

        #region EDI 

        /// <summary>
        /// The company comes from SecurityFacade rather than from the caller. It is paired with the
        /// entity type to select the mappings returned through the out list.
        /// </summary>
        public static void GetEntityMappings(EntityType entityType, out List<EntityMapping> entityMappings)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetEntityMappings(SecurityFacade.CurrentUserCompanyID, entityType, out entityMappings);
        }

        /// <summary>
        /// Unlike GetEntityMappings, no company ID is passed here; the job set ID alone selects the
        /// patient mappings.
        /// </summary>
        public static void GetPatientEntityMappingsByEDIJobSet(int ediJobSetID, out List<EntityMapping> entityMappings)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetPatientEntityMappingsByJobSet(ediJobSetID, out entityMappings);
        }

        public static void AddEntityMappings(List<EntityMapping> entityMappings)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Stores the acting user's name from the thread principal and the current company with
            // the mappings, so the principal must be set on this thread before calling.
            _bif.AddEntityMappings(Thread.CurrentPrincipal.Identity.Name, SecurityFacade.CurrentUserCompanyID,
                                   entityMappings);
        }

        public static List<EDIJobSet> GetActiveEDIJobSets()
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Job sets are requested for the current user's company, whereas the two
            // GetEDIJobSetInfo overloads below take a bare job set ID.
            return _bif.GetActiveEDIJobSetsForCompany(SecurityFacade.CurrentUserCompanyID);
        }

        public static EDIJobSet GetEDIJobSetInfo(int ediJobSetID)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _bif.GetJobSetInfo(ediJobSetID);
        }

        /// <summary>
        /// Overload that also passes the machine ID to the lookup; the single-argument version
        /// above looks up by job set ID only.
        /// </summary>
        public static EDIJobSet GetEDIJobSetInfo(int ediJobSetID, string machineID)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _bif.GetJobSetInfo(ediJobSetID, machineID);
        }

        /// <summary>
        /// The job set is passed on together with the current company ID. The ref parameter itself
        /// is not reassigned in this method.
        /// </summary>
        public static void AddEDIJobSet(ref EDIJobSet ediJobSet)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.AddEDIJobSet(SecurityFacade.CurrentUserCompanyID, ediJobSet);
        }

        /// <summary>
        /// Jobs are selected by machine ID alone, with no company or job set filter applied at this
        /// level.
        /// </summary>
        public static void GetEDIPatientJobs(string machineId, out List<EDIPatientJob> ediPatientJobs)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetEDIPatientJobs(machineId, out ediPatientJobs);
        }

        public static void GetEDIJobsPendingCompliance(int ediJobSetId, string machineId, out List<EDIJob> ediJobs)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetEDIJobsPendingCompliance(ediJobSetId, machineId, out ediJobs);
        }

        /// <summary>
        /// Status writes carry the machine ID. The GetEDIJobStatus overloads below read with the
        /// same job ID and machine ID pair.
        /// </summary>
        public static void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus, string machineId)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.SetEDIJobStatus(ediJobId, ediJobStatus, machineId);
        }

        public static void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetEDIJobStatus(ediJobId, machineId, out ediJobStatus);
        }

        /// <summary>
        /// Same as the overload above, but also returns the ID of the job set that owns the job.
        /// </summary>
        public static void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus,
                                           out int ediJobSetID)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetEDIJobStatus(ediJobId, machineId, out ediJobStatus, out ediJobSetID);
        }

        public static void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus, string machineId)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.SetEDIJobSetStatus(ediJobSetId, ediJobSetStatus, machineId);
        }

        /// <summary>
        /// Besides the job set ID and count, the update also receives the thread principal's name
        /// and the current company.
        /// </summary>
        public static void SetEDIJobSetEDIEntityJobCount(int ediJobSetId, int ediEntityJobCount)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.UpdateEDIJobSetEDIEntityJobCount(ediJobSetId, ediEntityJobCount,
                                                  Thread.CurrentPrincipal.Identity.Name, SecurityFacade.CurrentUserCompanyID);
        }

        /// <summary>
        /// The mapping job set is looked up per company, using the current user's company ID.
        /// </summary>
        public static void GetEDIMappingJobSet(out EDIJobSet ediJobSet)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetEDIMappingJobSet(SecurityFacade.CurrentUserCompanyID, out ediJobSet);
        }


        /// <summary>
        /// Does not go through _bif. The result is read from the PatientEntityMappings property of
        /// a GetPatientEntityMappings object built for the given job set ID.
        /// </summary>
        public static List<PatientEntityMapping> GetPatientEntityMappings(int ediJobSetId)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            GetPatientEntityMappings getPatientEntityMappings = new GetPatientEntityMappings(ediJobSetId);
            return getPatientEntityMappings.PatientEntityMappings;
        }

        public static void GetEDIJobSetPatientDemographicsTransferCount(int ediJobSetID, out int processedDemoCount)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.GetEDIJobSetPatientDemographicsTransferCount(ediJobSetID, out processedDemoCount);
        }

        #endregion 

        #region Compliance Import

        /// <summary>
        /// Arguments are evaluated left to right, so the job set's data source type is looked up
        /// from the entity job ID before the insert runs. Both calls use the same jobID, and the
        /// compressed bytes and compression type are forwarded as given.
        /// </summary>
        public static void InsertComplianceImportJob(int jobID, byte[] complianceData, CompressionTypes compression)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.InsertEDIComplianceImportJob(jobID, complianceData,
                                                 _bif.GetEDIJobSetDataSourceTypeByEntityJobID(jobID),
                                                 compression);
        }

        #endregion

        #region Doing Work

        /// <summary>
        /// A new EncoreLegacyDataImport is created for each call, so no instance state carries over
        /// between documents. It receives the current company, the principal's name and the entity
        /// job ID.
        /// </summary>
        public static void DoPatientImportWork(XmlDocument xmlDocument, int ediEntityJobID)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            EncoreLegacyDataImport legacyDataImport = new EncoreLegacyDataImport();
            legacyDataImport.DoPatientImportWork(xmlDocument, SecurityFacade.CurrentUserCompanyID, Thread.CurrentPrincipal.Identity.Name, ediEntityJobID);
        }

        #endregion

        /// <summary>
        /// Passes no company ID or user name, so which job sets get processed is decided entirely
        /// inside BulkImportFacade.
        /// </summary>
        public static void ProcessCompletedJobSets()
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            _bif.ProcessCompletedJobSets();
        }

        /// <summary>
        /// Forwards the stall time and both statuses unchanged and returns the int produced by
        /// BulkImportFacade.
        /// </summary>
        public static int RecoverStalledEDIEntityJobs(TimeSpan stallTime, EDIJobStatus ediEntityJobStatus,
                                                      EDIJobStatus recoverToStatus)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _bif.RecoverStalledEDIEntityJobs(stallTime, ediEntityJobStatus, recoverToStatus);
        }

        /// <summary>
        /// Created once when the type initializes and shared by all calls on all threads; every
        /// _bif method above depends on this single instance.
        /// </summary>
        static BulkImportFacade _bif = BulkImportFacade.Factory();

        #endregion

        #region Upload Scheduling 

        // _____________________________________________________________________

        public static bool TryToInsertComplianceImportJob(AuthToken authToken, int sizeInBytes, out UploadResponse uploadResponse)
        {
            // Each upload-scheduling method runs the same permission check as the import methods
            // before touching the schedule manager.
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            // A manager is obtained from UploadScheduleManager.Factory on every call, rather than
            // held in a static field like _bif.
            UploadScheduleManager uploadScheduleManager = UploadScheduleManager.Factory();

            uploadResponse = null;

            return uploadScheduleManager.TryToInsertComplianceImportJob(authToken, sizeInBytes, out uploadResponse);
        }

        // _____________________________________________________________________

        public static bool DoesClientHaveExistingReservation(AuthToken authToken,
            out int millisecondsUntilReservationStart)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            UploadScheduleManager uploadScheduleManager = UploadScheduleManager.Factory();

            millisecondsUntilReservationStart = 0;

            return uploadScheduleManager.DoesClientHaveExistingReservation(authToken, out millisecondsUntilReservationStart);
        }

        // _____________________________________________________________________

        public static UploadResponse MakeClientUploadReservation(AuthToken authToken, string machineID)
        {
            if (!SecurityFacade.IsAuthorized(encoreLegacyDataImport))
            {
                throw new SecurityException("Unauthorized access", MethodBase.GetCurrentMethod().DeclaringType);
            }

            UploadScheduleManager uploadScheduleManager = UploadScheduleManager.Factory();

            // The reservation response comes straight from the manager, which receives the machine
            // ID together with the auth token.
            return uploadScheduleManager.MakeClientUploadReservation(authToken, machineID);
        }

        // _____________________________________________________________________


        #endregion

    }
}
