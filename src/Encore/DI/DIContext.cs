/*
 * Keeps a fixed table from names to factory delegates, and each GetObject call runs the delegate
 * for the name, so every call returns a new instance and nothing is cached. Callers receive an
 * object and must cast it to the type they expect. Some names share a class: three names create
 * DeviceDataAccess, two create PrescriptionDataAccess, and the two serial number validator names
 * differ only in the argument passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Encore.BL.Notification;
using Encore.BL.Prescription;
using Encore.BL.Questionnaires;
using Encore.BL.TherapyData;
using Encore.BL.Validation;
using Encore.DAL.SQLServer;

namespace Encore.DI
{
    /// <summary>
    /// The registry of the objects the business layer asks for by name; a new object per call.
    /// </summary>
    public static class DIContext
    {
        #region Fields

        /// <summary>
        /// Keys are compared with the dictionary's default string comparer, so a name must match
        /// exactly, with case and any "ProductSupport." prefix; the table is filled once, when the
        /// class is first initialized, and no code here changes it afterwards.
        /// </summary>
        private static readonly Dictionary<string, Func<object>> _registry = new Dictionary<string, Func<object>>
        {
            { "AccessoryPrescription", () => new AccessoryPrescription() },
            { "AccessoryPrescriptionDataAccess", () => new PrescriptionDataAccess() },
            { "AppConfigDataAccess", () => new AppConfigDataAccess() },
            { "AuditLogDataAccess", () => new AuditLogDataAccess() },
            { "CustomQuestionnaireDataAccess", () => new CustomQuestionnaireDataAccess() },
            { "DALTransaction", () => new DALTransaction() },
            { "DeviceDataAccess", () => new DeviceDataAccess() },
            { "DevicePerformanceCheckValidator", () => new DevicePerformanceCheckValidator() },
            { "DeviceRxBO", () => new DeviceRxBO() },
            { "DeviceSupportDataAccess", () => new DeviceDataAccess() },
            { "EDIBulkExportDataAccess", () => new EDIBulkExportDataAccess() },
            { "EDIImportDataAccess", () => new EDIImportDataAccess() },
            { "EntitySettingsValidator", () => new EntitySettingsValidator() },
            { "ESS", () => new ESS() },
            { "FeatureDataAccess", () => new FeatureDataAccess() },
            { "FOSQ", () => new FOSQ() },
            { "HL7DataAccess", () => new HL7DataAccess() },
            { "HumidifierPrescription", () => new HumidifierPrescription() },
            { "ListDataAccess", () => new ListDataAccess() },
            { "MaskPrescription", () => new MaskPrescription() },
            { "NotificationDataAccess", () => new NotificationDataAccess() },
            { "Notifications", () => new Notifications() },
            { "OfficeDataAccess", () => new OfficeDataAccess() },
            { "PatientDataAccess", () => new PatientDataAccess() },
            { "PersonDataAccess", () => new PersonDataAccess() },
            { "PrescriptionDataAccess", () => new PrescriptionDataAccess() },
            { "ProductSupport.CompanyDataAccess", () => new CompanyDataAccess() },
            { "ProductSupport.ModemDataAccess", () => new ModemDataAccess() },
            { "RecalculationDataAccess", () => new RecalculationDataAccess() },
            { "ReminderDataAccess", () => new ReminderDataAccess() },
            { "SampleNLMDataDataAccess", () => new SampleNLMDataDataAccess() },
            { "SecurityDataAccess", () => new SecurityDataAccess() },
            { "SerialNumberValidator", () => new SerialNumberValidator(null) },
            { "SerialNumberValidatorQSeries", () => new SerialNumberValidator("QSeries") },
            { "SettingsDataAccess", () => new SettingsDataAccess() },
            { "ShortFOSQ", () => new ShortFOSQ() },
            { "SupplyReplacementDataAccess", () => new SupplyReplacementDataAccess() },
            { "TherapyDataAccess", () => new TherapyDataAccess() },
            { "TherapyDeviceDataAccess", () => new DeviceDataAccess() },
            { "UserDataAccess", () => new UserDataAccess() },
        };

        #endregion

        #region Methods

        /// <summary>
        /// Creates the object registered under the name.
        /// </summary>
        /// <param name="name">The registered name, e.g. "UserDataAccess".</param>
        public static object GetObject(string name)
        {
            Func<object> create;
            // A null name makes TryGetValue throw ArgumentNullException before this check; any
            // other name that is not registered ends in the ArgumentException below, which names
            // the parameter.
            if (!_registry.TryGetValue(name, out create))
            {
                throw new ArgumentException("No object is registered under the name " + name + ".", "name");
            }
            // The delegate runs on every call, so each call constructs a new object; the two
            // SerialNumberValidator entries pass null or "QSeries" to its constructor.
            return create();
        }

        #endregion
    }
}
