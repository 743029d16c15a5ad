/*
 * Validates and stores one accessory prescription held in Data. ValidationResults runs the shared
 * patient-and-list-item rules plus a quantity rule, and Save stores Data through a data-access
 * object resolved at save time, but only when nothing is broken. Save returns the results either
 * way.
 */
using Encore.BL.Interface.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Prescription
{
    public class AccessoryPrescription : IAccessoryPrescription
    {
        /// <summary>
        /// Starts as an empty container so that validation can run before the caller fills it.
        /// </summary>
        public AccessoryPrescriptionData Data { get; set; } = new AccessoryPrescriptionData();

        public ValidationResults ValidationResults
        {
            // Rebuilt on every read, so it always reflects the current Data.
            get
            {
                ValidationResults results = PrescriptionRules.ValidateItem(Data.PatientID, Data.AccessoryId, ListTypes.AccessoryList, "errAccessoryRequired");
                // Quantities of zero or below add errQuantityInvalid alongside any patient or
                // accessory errors.
                if (Data.Quantity < 1)
                {
                    results.AddResult(new ValidationResult("errQuantityInvalid", Data.Quantity, "errQuantityInvalid", null, null));
                }
                return results;
            }
        }

        public ValidationResults Save()
        {
            // Read once, so validation runs a single time per save and the returned results match
            // what gated the store.
            ValidationResults results = ValidationResults;
            if (results.IsValid)
            {
                ((IAccessoryPrescriptionDataAccess)DIContext.GetObject("AccessoryPrescriptionDataAccess")).SaveAccessoryPrescription(Data);
            }
            return results;
        }
    }
}
