using System.Collections.Generic;
using Encore.DataContainers.Prescription;

namespace Encore.DAL.Interface.Prescription
{
    /// <summary>
    /// Data access of the accessory prescriptions, which are kept as one current prescription per
    /// accessory and patient.
    /// </summary>
    public interface IAccessoryPrescriptionDataAccess
    {
        /// <summary>The patient's current accessory prescriptions, one per accessory.</summary>
        IList<AccessoryPrescriptionData> LoadByPatientID(int patientID);

        /// <summary>Stores the prescription as the patient's current one of its accessory and sets its id.</summary>
        void SaveAccessoryPrescription(AccessoryPrescriptionData prescription);
    }
}
