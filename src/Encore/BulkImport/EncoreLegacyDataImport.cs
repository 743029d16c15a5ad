using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Encore.Auditor;
using Encore.BL.Entity;
using Encore.BL.Wrappers;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DataContainers;
using Encore.DI;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.People;
using Encore.Logger;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using EncorePatient = Encore.DataContainers.People.Patient;

namespace Encore.BulkImport
{
    /// <summary>
    /// Imports patients of an older Encore installation: a document (root Patients) of EDI patients (PatientDT elements)
    /// whose Id is the old installation's.
    /// </summary>
    public class EncoreLegacyDataImport
    {
        private readonly IEDIImportDataAccess _dataAccess = (IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess");

        /// <summary>
        /// Updates the mapped patients and adds and maps the others through the patient rules, then marks the company's job
        /// PatientImported, or Failed when a patient was refused.
        /// </summary>
        public void DoPatientImportWork(XmlDocument xmlDocument, int companyId, string userName, int ediEntityJobID)
        {
            EDIJob job = BulkImportFacade.GetEDIJob(ediEntityJobID, companyId, null);
            List<PatientDT> patients = (List<PatientDT>)new XmlSerializer(typeof(List<PatientDT>), new XmlRootAttribute("Patients"))
                .Deserialize(new XmlNodeReader(xmlDocument));
            List<EntityMapping> mappings = new List<EntityMapping>();
            foreach (PatientDT dt in patients)
            {
                int legacyId = dt.Id;
                dt.Id = _dataAccess.GetEntityMappings(companyId, EntityType.Patient, 0, legacyId).Select(m => m.EncoreId).FirstOrDefault();
                if (dt.Id == 0)
                {
                    CreateEntities.CreatePatients(new List<PatientDT> { dt }, companyId, userName, job.JobSetId);
                }
                else if (!Update(dt, companyId, userName, job.JobId))
                {
                    dt.Id = 0;
                }
                if (dt.Id != 0)
                {
                    mappings.Add(new EntityMapping { EntityType = EntityType.Patient, LegacyId = legacyId, EncoreId = dt.Id, JobSetId = job.JobSetId });
                }
            }
            _dataAccess.AddEntityMappings(userName, companyId, mappings, job.JobId);
            _dataAccess.SetEDIJobStatus(job.JobId, mappings.Count == patients.Count ? EDIJobStatus.PatientImported : EDIJobStatus.Failed, companyId, null);
        }

        private static bool Update(PatientDT dt, int companyId, string userName, int jobId)
        {
            EncorePatient patient = CreateEntities.ToPatient(dt);
            patient.PatientID = dt.Id;
            ValidationResults results;
            if (!new PatientManager().UpdatePatient(patient, null, dt.SleepDoctorId, dt.PrimaryCarePhysicianId, dt.ClinicianId, out results))
            {
                Log.LogWarn("EDI job " + jobId + " of " + userName + ": patient '" + dt.ExternalId + "' refused.", null, typeof(EncoreLegacyDataImport));
                return false;
            }
            CreateEntities.SetPatientLinks(dt);
            AuditBL.LogAudit(UserAction.AdministrationPatientEdited, companyId, dt.OfficeId, 0, dt.Id, "EDI job " + jobId);
            return true;
        }
    }
}
