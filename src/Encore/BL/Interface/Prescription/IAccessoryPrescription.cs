using Encore.DataContainers.Prescription;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Interface.Prescription
{
    public interface IAccessoryPrescription
    {
        /// <summary>
        /// The prescription that Save checks and stores; ValidationResults lists the rules it
        /// breaks.
        /// </summary>
        AccessoryPrescriptionData Data { get; set; }

        /// <summary>The broken rules: a patient of the company, an active accessory of its list and a quantity of one or more.</summary>
        ValidationResults ValidationResults { get; }

        /// <summary>Stores the prescription as the patient's current one of its accessory when it keeps the rules.</summary>
        ValidationResults Save();
    }
}
