/*
 * Exposes EDI bulk-import operations over a data access resolved from the DI container on each
 * use. Where callers don't pass a company or user, it fills in the signed-in user's company or
 * identity. Reading or setting a job's status, and reading its data source type, go through
 * GetEDIJob first. So a job the data access doesn't return for the given company or machine raises
 * an exception before anything is read or written. Results come back either as return values or
 * through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Compression;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.Security;

namespace Encore.BulkImport
{
    /// <summary>The business object of EDI bulk imports: the jobs that bring a DME's records into Encore.</summary>
    public class BulkImportFacade
    {
        /// <summary>
        /// Returns a new instance on each call. The class has no instance fields, so instances are
        /// interchangeable.
        /// </summary>
        public static BulkImportFacade Factory()
        {
            return new BulkImportFacade();
        }

        /// <summary>Queues serialized, compressed patients of an EDI job set as a patient-creation job of the signed-in user's company.</summary>
        public void InsertEDIPatientCreationJob(int jobSetID, byte[] patientsSerialized, CompressionTypes compression)
        {
            // The company id and the user name are both read from this one identity, so the queued
            // job is attributed to the caller's own company.
            EncoreIdentity identity = SecurityFactory.GetSecurityBaseInstance().CurrentIdentity;
            ((IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess")).InsertEDIPatientCreationJob(jobSetID, identity.CompanyId, identity.Name,
                patientsSerialized, compression);
        }

        internal static IEDIImportDataAccess DataAccess
        {
            // Resolved from the DI container on every access rather than cached in a field.
            get { return (IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess"); }
        }

        internal static int CompanyId
        {
            // Read on every access, and used to scope lookups where the caller supplies no
            // company.
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID; }
        }

        public void GetEntityMappings(int companyId, EntityType entityType, out List<EntityMapping> entityMappings)
        {
            // Passes 0 for the last two arguments; the job-set variant below passes the job set id
            // in the third.
            entityMappings = DataAccess.GetEntityMappings(companyId, entityType, 0, 0);
        }

        public void GetPatientEntityMappingsByJobSet(int ediJobSetID, out List<EntityMapping> entityMappings)
        {
            // Scoped to the signed-in user's company, not to one the caller supplies.
            entityMappings = DataAccess.GetEntityMappings(CompanyId, EntityType.Patient, ediJobSetID, 0);
        }

        public void AddEntityMappings(string userName, int companyId, List<EntityMapping> entityMappings)
        {
            DataAccess.AddEntityMappings(userName, companyId, entityMappings, 0);
        }

        public List<EDIJobSet> GetActiveEDIJobSetsForCompany(int companyId)
        {
            return DataAccess.GetActiveEDIJobSets(companyId);
        }

        /// <summary>A job set of the user's company.</summary>
        public EDIJobSet GetJobSetInfo(int ediJobSetID)
        {
            // Passes no machine id, so the lookup is scoped by company.
            return DataAccess.GetEDIJobSet(ediJobSetID, CompanyId, null);
        }

        /// <summary>A job set of the machine.</summary>
        public EDIJobSet GetJobSetInfo(int ediJobSetID, string machineID)
        {
            // Passes 0 as the company and gives the machine id instead, the reverse of the
            // overload above.
            return DataAccess.GetEDIJobSet(ediJobSetID, 0, machineID);
        }

        public void AddEDIJobSet(int companyId, EDIJobSet ediJobSet)
        {
            // The recorded user name is the signed-in identity's, while the company comes from the
            // caller.
            DataAccess.AddEDIJobSet(companyId, SecurityFactory.GetSecurityBaseInstance().CurrentIdentity.Name, ediJobSet);
        }

        /// <summary>Takes the machine's queued jobs.</summary>
        public void GetEDIPatientJobs(string machineId, out List<EDIPatientJob> ediPatientJobs)
        {
            ediPatientJobs = DataAccess.TakeEDIPatientJobs(machineId);
        }

        /// <summary>The jobs whose patients are imported.</summary>
        public void GetEDIJobsPendingCompliance(int ediJobSetId, string machineId, out List<EDIJob> ediJobs)
        {
            ediJobs = DataAccess.GetEDIJobsPendingCompliance(ediJobSetId, machineId);
        }

        public void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus, string machineId)
        {
            // Looks the job up by machine only (company 0) and passes on the id of the job found.
            // A job unknown to that machine throws before any status is written.
            DataAccess.SetEDIJobStatus(GetEDIJob(ediJobId, 0, machineId).JobId, ediJobStatus);
        }

        public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus)
        {
            // Uses the same machine-only lookup, so an unknown job throws instead of yielding a
            // default status.
            ediJobStatus = GetEDIJob(ediJobId, 0, machineId).Status;
        }

        public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus, out int ediJobSetID)
        {
            // One lookup fills both out values, so the status and the job set come from the same
            // read.
            EDIJob job = GetEDIJob(ediJobId, 0, machineId);
            ediJobStatus = job.Status;
            ediJobSetID = job.JobSetId;
        }

        /// <summary>A job of the company or machine; refused when there is none.</summary>
        internal static EDIJob GetEDIJob(int jobId, int companyId, string machineId)
        {
            EDIJob job = DataAccess.GetEDIJob(jobId, companyId, machineId);
            // A missing job is an error here rather than null, so callers can use the job's
            // members directly.
            if (job == null)
            {
                // Uses the application's own ArgumentException type and names jobId as the
                // parameter.
                throw new Encore.Exception.ArgumentException("No such EDI job " + jobId + ".", "jobId");
            }
            return job;
        }

        public void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus, string machineId)
        {
            DataAccess.SetEDIJobSetStatus(ediJobSetId, ediJobSetStatus, machineId);
        }

        /// <summary>Sets the number of jobs announced for a job set.</summary>
        public void UpdateEDIJobSetEDIEntityJobCount(int ediJobSetId, int ediEntityJobCount, string userName, int companyId)
        {
            // The user and company are taken from the caller, not from the signed-in identity.
            DataAccess.SetEDIJobSetEntityJobCount(ediJobSetId, ediEntityJobCount, userName, companyId);
        }

        /// <summary>The company's latest active mapping job set.</summary>
        public void GetEDIMappingJobSet(int companyId, out EDIJobSet ediJobSet)
        {
            // Takes the last set marked as mapping, in the order the data access returns the
            // active sets; null when no set is marked.
            ediJobSet = DataAccess.GetActiveEDIJobSets(companyId).LastOrDefault(s => s.IsMapping);
        }

        /// <summary>The number of patients a job set mapped.</summary>
        public void GetEDIJobSetPatientDemographicsTransferCount(int ediJobSetID, out int processedDemoCount)
        {
            // Counts the job set's patient mappings within the signed-in user's company.
            processedDemoCount = DataAccess.GetEntityMappings(CompanyId, EntityType.Patient, ediJobSetID, 0).Count;
        }

        public EDIDataSourceType GetEDIJobSetDataSourceTypeByEntityJobID(int jobID)
        {
            // Looks the job up by the signed-in user's company with no machine id; a job not found
            // that way throws.
            return GetEDIJob(jobID, CompanyId, null).DataSourceType;
        }

        public void InsertEDIComplianceImportJob(int jobID, byte[] complianceData, EDIDataSourceType dataSourceType, CompressionTypes compression)
        {
            // Unlike the status methods, the job id is passed straight through without a GetEDIJob
            // check.
            DataAccess.InsertEDIComplianceImportJob(jobID, complianceData, dataSourceType, compression);
        }

        /// <summary>Completes the job sets whose announced jobs are all complete or failed.</summary>
        public void ProcessCompletedJobSets()
        {
            DataAccess.ProcessCompletedJobSets();
        }

        /// <summary>Moves jobs stalled in a status to another; returns their number.</summary>
        public int RecoverStalledEDIEntityJobs(TimeSpan stallTime, EDIJobStatus ediEntityJobStatus, EDIJobStatus recoverToStatus)
        {
            return DataAccess.RecoverStalledEDIJobs(stallTime, ediEntityJobStatus, recoverToStatus);
        }
    }
}
