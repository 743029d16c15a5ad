/*
 * All three checks run in turn, and each failure adds its own result, so the caller sees every
 * broken rule at once rather than only the first.
 */
using System.Linq;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation
{
    /// <summary>
    /// The rules of a performance-check interaction: a patient of the interaction's company, at least one code,
    /// and each check reported once.
    /// </summary>
    public class DevicePerformanceCheckValidator : IDevicePerformanceCheckValidator
    {
        public ValidationResults Validate(DevicePerformanceCheckInteractionData perfCheckInteractionData)
        {
            ValidationResults results = new ValidationResults();
            // The patient's stored company must equal the interaction's company, so a patient of
            // another company fails here.
            if (((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientCompanyId(perfCheckInteractionData.PatientID) != perfCheckInteractionData.InteractionCompanyID)
            {
                results.AddResult(new ValidationResult("errPerformanceCheckPatientInvalid", perfCheckInteractionData, "errPerformanceCheckPatientInvalid", null, null));
            }
            if (perfCheckInteractionData.PerformanceCodes.Count == 0)
            {
                results.AddResult(new ValidationResult("errPerformanceCheckCodesRequired", perfCheckInteractionData, "errPerformanceCheckCodesRequired", null, null));
            }
            // Codes are grouped by CodeNumber, and any group with more than one entry fails. For
            // example, codes 3, 5, 3 give a group of two 3s. An empty list passes this check and
            // fails only the check above.
            if (perfCheckInteractionData.PerformanceCodes.GroupBy(c => c.CodeNumber).Any(g => g.Count() > 1))
            {
                results.AddResult(new ValidationResult("errPerformanceCheckCodeRepeated", perfCheckInteractionData, "errPerformanceCheckCodeRepeated", null, null));
            }
            // When no check failed, the results are empty and count as valid.
            return results;
        }
    }
}
