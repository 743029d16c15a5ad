using System.Collections.Generic;
using Encore.EDI.DataContainers.Import;

namespace Encore.BulkImport
{
    /// <summary>The patient mappings of a job set of the user's company, with their jobs.</summary>
    public class GetPatientEntityMappings
    {
        /// <summary>
        /// Loads the mappings once, at construction; an instance never sees later changes to the
        /// job set, so build a new one to re-read them.
        /// </summary>
        public GetPatientEntityMappings(int ediJobSetId)
        {
            // The company is always BulkImportFacade.CompanyId, never a parameter, so only the job
            // set id comes from the caller.
            PatientEntityMappings = BulkImportFacade.DataAccess.GetPatientEntityMappings(ediJobSetId, BulkImportFacade.CompanyId);
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public List<PatientEntityMapping> PatientEntityMappings { get; private set; }
    }
}
