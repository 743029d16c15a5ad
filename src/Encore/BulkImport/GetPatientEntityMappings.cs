using System.Collections.Generic;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DI;
using Encore.EDI.DataContainers.Import;
using Encore.Security;

namespace Encore.BulkImport
{
    /// <summary>Reads the patient mappings of an EDI job set of the signed-in user's company, with their jobs.</summary>
    public class GetPatientEntityMappings
    {
        /// <summary>Reads the mappings of the job set.</summary>
        public GetPatientEntityMappings(int ediJobSetId)
        {
            PatientEntityMappings = ((IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess"))
                .GetPatientEntityMappings(ediJobSetId, SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID);
        }

        /// <summary>The mappings read.</summary>
        public List<PatientEntityMapping> PatientEntityMappings { get; private set; }
    }
}
