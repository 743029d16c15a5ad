using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Prescription
{
    /// <summary>
    /// The rules every prescription keeps.
    /// </summary>
    internal static class PrescriptionRules
    {
        /// <summary>The broken rule of the patient: it must be a patient of the signed-in user's company.</summary>
        internal static ValidationResults ValidatePatient(int patientId)
        {
            ValidationResults results = new ValidationResults();
            IPatientDataAccess patients = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            if (patientId <= 0 || patients.GetPatientCompanyId(patientId) != SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID)
            {
                results.AddResult(new ValidationResult("errPatientRequired", patientId, "errPatientRequired", null, null));
            }
            return results;
        }

        /// <summary>The broken rules of a prescription of an item of a list: a patient of the company and an active item of its list.</summary>
        internal static ValidationResults ValidateItem(int patientId, int itemId, ListTypes listType, string itemErrorKey)
        {
            ValidationResults results = ValidatePatient(patientId);
            if (!((IListDataAccess)DIContext.GetObject("ListDataAccess")).GetActiveListItems(listType).Any(i => i.DataID == itemId))
            {
                results.AddResult(new ValidationResult(itemErrorKey, itemId, itemErrorKey, null, null));
            }
            return results;
        }
    }
}
