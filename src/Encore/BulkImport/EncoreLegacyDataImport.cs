/*
 * Imports patients from a list read out of a "Patients" XML document, keyed by each patient's old
 * id. It looks up each nonzero old id in the company's entity mappings. Unmapped patients are
 * created under the job's job set, and mapped ones are updated, relinked and audited. Each patient
 * that ends with a nonzero Encore id adds one old-to-new mapping. All mappings are stored in one
 * call after the loop, and the job's status then depends on whether every patient in the list
 * produced a mapping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Encore.Auditor;
using Encore.BL.Entity;
using Encore.BL.Wrappers;
using Encore.DataContainers;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.People;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using EncorePatient = Encore.DataContainers.People.Patient;

namespace Encore.BulkImport
{
    /// <summary>Imports patients of an older Encore installation (the document: README).</summary>
    public class EncoreLegacyDataImport
    {
        /// <summary>
        /// Static, so the serializer with its "Patients" root is built once and reused by every
        /// call.
        /// </summary>
        private static readonly XmlSerializer Patients = new XmlSerializer(typeof(List<PatientDT>), new XmlRootAttribute("Patients"));

        /// <summary>Updates mapped patients, adds and maps others; the job becomes PatientImported, or Failed when one is refused or has no Id.</summary>
        public void DoPatientImportWork(XmlDocument xmlDocument, int companyId, string userName, int ediEntityJobID)
        {
            EDIJob job = BulkImportFacade.GetEDIJob(ediEntityJobID, companyId, null);
            List<PatientDT> patients = (List<PatientDT>)Patients.Deserialize(new XmlNodeReader(xmlDocument));
            List<EntityMapping> mappings = new List<EntityMapping>();
            foreach (PatientDT dt in patients)
            {
                // Kept because dt.Id is overwritten with the Encore id below, but the mapping
                // needs the old id.
                int legacyId = dt.Id;
                if (legacyId == 0)
                {
                    // A skipped patient adds no mapping, so the count check at the end marks the
                    // job Failed.
                    continue;
                }
                // Job set 0 searches mappings of every job set; FirstOrDefault yields 0 when the
                // old id was never mapped.
                dt.Id = BulkImportFacade.DataAccess.GetEntityMappings(companyId, EntityType.Patient, 0, legacyId).Select(m => m.EncoreId).FirstOrDefault();
                if (dt.Id == 0)
                {
                    // A mapping is added below only when dt.Id is nonzero after this call.
                    CreateEntities.CreatePatients(new List<PatientDT> { dt }, companyId, userName, job.JobSetId);
                }
                else if (!Update(dt, companyId, job.JobId))
                {
                    // Zeroing the id keeps a refused update out of the mappings.
                    dt.Id = 0;
                }
                if (dt.Id != 0)
                {
                    mappings.Add(new EntityMapping { EntityType = EntityType.Patient, LegacyId = legacyId, EncoreId = dt.Id, JobSetId = job.JobSetId });
                }
            }
            BulkImportFacade.DataAccess.AddEntityMappings(userName, companyId, mappings, job.JobId);
            // Example: 5 patients where one has Id 0 give 4 mappings against 5 patients, so the
            // job becomes Failed.
            BulkImportFacade.DataAccess.SetEDIJobStatus(job.JobId, mappings.Count == patients.Count ? EDIJobStatus.PatientImported : EDIJobStatus.Failed);
        }

        private static bool Update(PatientDT dt, int companyId, int jobId)
        {
            EncorePatient patient = CreateEntities.ToPatient(dt);
            patient.PatientID = dt.Id;
            ValidationResults results;
            // The validation results are not looked at; a refused update only makes this return
            // false, skipping the link and audit steps.
            if (!new PatientManager().UpdatePatient(patient, null, dt.SleepDoctorId, dt.PrimaryCarePhysicianId, dt.ClinicianId, out results))
            {
                return false;
            }
            CreateEntities.SetPatientLinks(dt);
            AuditBL.LogAudit(UserAction.AdministrationPatientEdited, companyId, dt.OfficeId, 0, dt.Id, "EDI job " + jobId);
            return true;
        }
    }
}
