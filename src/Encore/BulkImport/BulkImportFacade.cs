using Compression;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Security;

namespace Encore.BulkImport
{
    /// <summary>The business object of EDI bulk imports: the jobs that bring a DME's records into Encore.</summary>
    public class BulkImportFacade
    {
        /// <summary>Creates a BulkImportFacade.</summary>
        public static BulkImportFacade Factory()
        {
            return new BulkImportFacade();
        }

        /// <summary>Queues serialized, compressed patients of an EDI job set as a patient-creation job of the signed-in user's company.</summary>
        public void InsertEDIPatientCreationJob(int jobSetID, byte[] patientsSerialized, CompressionTypes compression)
        {
            EncoreIdentity identity = SecurityFactory.GetSecurityBaseInstance().CurrentIdentity;
            ((IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess")).InsertEDIPatientCreationJob(jobSetID, identity.CompanyId, identity.Name,
                patientsSerialized, compression);
        }
    }
}
