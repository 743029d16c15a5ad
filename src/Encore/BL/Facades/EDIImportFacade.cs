/*
 * Looks up equipment data for an EDI import by company, equipment type and description. The data
 * access object is resolved by name from the DI container, and the lookup result is returned as it
 * comes back.
 */
using Encore.EDI.DataContainers.Import;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers.Types.People;
using Encore.EDI.DataContainers.Types.Prescription;
using Encore.EDI.DataContainers.Types.Insurance;
using Encore.EDI.DataContainers.Types.BusinessUnits;
using Encore.Exception;
using Encore.BulkImport;
using Encore.DI;
using Encore.DAL.Interface.EDIBulkImport;

namespace Encore.BL.Facades
{
    public class EDIImportFacade
    {
        /// <summary>
        /// Gets the Equipment
        /// </summary>
        /// <param name="companyID">The company ID.</param>
        /// <param name="equipmentType">The equipment type.</param>
        /// <param name="equipmentDescription">The equipment description.</param>
        /// <returns>Returns the equipment data.</returns>
        public static EquipmentData GetEDIEquipmentByDescription(int companyID, Encore.DataContainers.EquipmentType equipmentType, string equipmentDescription)
        {
            // The object is fetched again on every call rather than cached. The cast throws
            // InvalidCastException if the object registered under this name does not implement
            // IEDIImportDataAccess.
            IEDIImportDataAccess ediImportDataAccess = (IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess");
            return ediImportDataAccess.GetEDIEquipmentByDescription(companyID, equipmentType, equipmentDescription);
        }
    }
}
