/*
 * Drives the legacy import facade (alias L) through whole job sets, using machine names that are
 * unique to each test. Jobs are queued as GZip-compressed patient XML. A machine fetches them, and
 * each is imported by legacy id, either updating the Encore patient it is already mapped to or
 * creating a new patient and a new mapping. The job statuses then decide when
 * ProcessCompletedJobSets closes the set. Other tests cover stalled-job recovery, client upload
 * slots with their byte allowance, and refusal to a user without the context.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Compression;
using Encore.BL.Facades;
using Encore.DataContainers.Security;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.Exception;
using RI.Encore.Web.Containers.ScheduleMgmt;
using Xunit;
using C = Compression.Compression;
using L = Encore.BL.Facades.EncoreLegacyDataImportFacade;

namespace Encore.Tests
{
    [Collection("Database")]
    public class LegacyDataImportTests
    {
        private static EDIJobSet NewSet(string pc)
        {
            // Each set lives in a new company. AddEDIJobSet takes the set by ref to fill in its
            // JobSetId.
            DatabaseFixture.SignInAsAdminOfNewCompany();
            EDIJobSet set = new EDIJobSet { MachineId = pc, DataSourceType = EDIDataSourceType.SmartCard };
            L.AddEDIJobSet(ref set);
            return set;
        }

        // queues a job as the client does
        private static void Queue(int jobSetId, int legacyId, string lastName)
        {
            // The legacy id becomes the XML Id, which decides whether the import updates a mapped
            // patient or creates a new one.
            string xml = "<Patients><PatientDT><Id>" + legacyId + "</Id><FirstName>Old</FirstName><LastName>" + lastName
                + "</LastName><BirthDate>1950-02-03</BirthDate><OfficeId>" + SecurityFacade.CurrentIdentity.OfficeId + "</OfficeId></PatientDT></Patients>";
            EncoreEntityFacade.CreatePatients(C.Compress(Encoding.UTF8.GetBytes(xml), CompressionTypes.GZip), jobSetId, CompressionTypes.GZip);
        }

        [Fact]
        public void JobsImportPatientsQueueComplianceAndComplete()
        {
            string pc = DatabaseFixture.UniqueName("m");
            EDIJobSet set = NewSet(pc), mapping = new EDIJobSet { MachineId = pc, IsMapping = true };
            L.AddEDIJobSet(ref mapping);
            // GetEDIMappingJobSet finds the set flagged IsMapping, not the SmartCard set.
            L.GetEDIMappingJobSet(out EDIJobSet found);
            L.SetEDIJobSetEDIEntityJobCount(set.JobSetId, 2);
            Assert.Equal((mapping.JobSetId, 2), (found.JobSetId, L.GetEDIJobSetInfo(set.JobSetId).EntityJobCount));

            // old patient 7 is mapped already
            var old = DatabaseFixture.AddPatient();
            // Legacy patient 7 is mapped to an existing Encore patient.
            L.AddEntityMappings(new List<EntityMapping> { new EntityMapping { EntityType = EntityType.Patient, LegacyId = 7, EncoreId = old.PatientID } });
            Queue(set.JobSetId, 7, "Renamed");
            Queue(set.JobSetId, 8, "Added");
            L.GetEDIPatientJobs(pc, out List<EDIPatientJob> jobs);
            // The first fetch takes both queued jobs for this machine, so an immediate second
            // fetch gets none.
            L.GetEDIPatientJobs(pc, out List<EDIPatientJob> none);
            Assert.Equal((2, 0), (jobs.Count, none.Count));
            foreach (EDIPatientJob job in jobs)
            {
                XmlDocument document = new XmlDocument();
                // Each job is decompressed with its own compression type before its XML is loaded.
                document.LoadXml(Encoding.UTF8.GetString(C.Decompress(job.Data, job.Compression)));
                L.DoPatientImportWork(document, job.JobId);
            }
            // Legacy patient 7 updates the mapped patient in place instead of creating a
            // duplicate.
            Assert.Equal("Renamed", DatabaseFixture.Sql<string>("SELECT LastName FROM Person WHERE PersonId = @PatientID", old));
            L.GetEntityMappings(EntityType.Patient, out List<EntityMapping> mappings);
            // Legacy patient 8 had no mapping and gets a new one after the existing mapping for 7.
            Assert.Equal((7, old.PatientID, 8), (mappings[0].LegacyId, mappings[0].EncoreId, mappings[1].LegacyId));
            L.GetPatientEntityMappingsByEDIJobSet(set.JobSetId, out List<EntityMapping> ofSet);
            L.GetEDIJobSetPatientDemographicsTransferCount(set.JobSetId, out int transferred);
            Assert.Equal((2, 2), (ofSet.Count, transferred));
            Assert.All(L.GetPatientEntityMappings(set.JobSetId), m => Assert.Equal(EDIJobStatus.PatientImported, m.Status));

            L.GetEDIJobsPendingCompliance(set.JobSetId, pc, out List<EDIJob> pending);
            // Queuing compliance data moves the job to ComplianceQueued.
            L.InsertComplianceImportJob(pending[0].JobId, new byte[] { 1, 2 }, CompressionTypes.GZip);
            Assert.Equal(1, DatabaseFixture.Sql<int>("SELECT DataSourceType FROM EDIComplianceImportJob WHERE JobId = @JobId", pending[0]));
            L.GetEDIJobStatus(pending[0].JobId, pc, out EDIJobStatus status);
            Assert.Equal(EDIJobStatus.ComplianceQueued, status);

            L.SetEDIJobStatus(pending[0].JobId, EDIJobStatus.Complete, pc);
            L.ProcessCompletedJobSets();
            // One job is still open, so the set stays Created.
            Assert.Equal(EDIJobSetStatus.Created, L.GetEDIJobSetInfo(set.JobSetId).Status);
            L.SetEDIJobStatus(pending[1].JobId, EDIJobStatus.Failed, pc);
            L.ProcessCompletedJobSets();
            // A Failed job counts as finished, so the set completes once both jobs are done.
            Assert.Equal(EDIJobSetStatus.Complete, L.GetEDIJobSetInfo(set.JobSetId, pc).Status);
            L.SetEDIJobSetStatus(mapping.JobSetId, EDIJobSetStatus.Cancelled, pc);
            // With the work set complete and the mapping set cancelled, no set remains active.
            Assert.Empty(L.GetActiveEDIJobSets());
        }

        [Fact]
        public void StalledJobsGoBackToTheStatusAsked()
        {
            string pc = DatabaseFixture.UniqueName("m");
            EDIJobSet set = NewSet(pc);
            Queue(set.JobSetId, 1, "Stalled");
            L.GetEDIPatientJobs(pc, out List<EDIPatientJob> jobs);
            Func<int> recover = () => L.RecoverStalledEDIEntityJobs(TimeSpan.FromHours(1), EDIJobStatus.InProgress, EDIJobStatus.Queued);
            // A job taken only moments ago is not older than one hour and is left alone.
            Assert.Equal(0, recover());
            // Moves the job's status time back two hours, past the one-hour limit.
            DatabaseFixture.Sql<int>("UPDATE EDIPatientJob SET StatusTime = datetime('now', '-2 hours') WHERE JobId = @JobId", jobs[0]);
            Assert.Equal(1, recover());
            L.GetEDIJobStatus(jobs[0].JobId, pc, out EDIJobStatus status, out int setId);
            // The recovered job goes back to Queued and still belongs to its set.
            Assert.Equal((EDIJobStatus.Queued, set.JobSetId), (status, setId));
        }

        [Fact]
        public void UploadsNeedTheClientsSlotAndAllowance()
        {
            DatabaseFixture.SignInAsAdminOfNewCompany();
            AuthToken first = new AuthToken { ClientID = "c1" }, second = new AuthToken { ClientID = "c2" };
            UploadResponse slot = L.MakeClientUploadReservation(first, "m1"), response;
            // The first client's slot is open now, so the wait is zero.
            Assert.True(L.DoesClientHaveExistingReservation(first, out int wait) && wait == 0);
            Assert.True(L.TryToInsertComplianceImportJob(first, 1000, out response));
            // The allowance is 52428800 bytes, which is 50 × 1024 × 1024, so 52427800 remain after
            // 1000 bytes.
            Assert.Equal(52428800 - 1000, response.AllowanceBytes);
            // The full allowance is more than what remains after the first upload.
            Assert.False(L.TryToInsertComplianceImportJob(first, 52428800, out response));
            Assert.Equal("SizeAllowanceExceeded", response.Reason);

            // The second client's slot starts where the first slot ends.
            Assert.Equal(slot.SlotEnd, L.MakeClientUploadReservation(second, "m2").SlotStart);
            Assert.True(L.DoesClientHaveExistingReservation(second, out wait) && wait > 200000);
            // The second client is still before its slot, so it may not upload.
            Assert.False(L.TryToInsertComplianceImportJob(second, 10, out response));
            Assert.Equal("OutsideReservedSlot", response.Reason);
        }

        [Fact]
        public void RefusedWithoutTheContext()
        {
            // The support account signs in successfully, so the refusals below come from the
            // missing context.
            Assert.Equal(AuthenticationResult.Successful, SecurityFacade.Authenticate(DatabaseFixture.SupportName, DatabaseFixture.SupportPassword));
            var set = new EDIJobSet();
            Assert.Throws<SecurityException>(() => L.AddEDIJobSet(ref set));
            Assert.Throws<SecurityException>(() => L.DoPatientImportWork(new XmlDocument(), 1));
            Assert.Throws<SecurityException>(() => L.MakeClientUploadReservation(new AuthToken(), "m"));
            Assert.Throws<SecurityException>(() => L.GetEDIJobSetInfo(1, "m"));
            Assert.Throws<SecurityException>(() => L.GetEDIJobStatus(1, "m", out EDIJobStatus status, out int setId));
        }
    }
}
