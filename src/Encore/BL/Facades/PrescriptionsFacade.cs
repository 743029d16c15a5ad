using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Workflow.Activities.Rules;
using Obtedex.HL7.HL7Encore.DataContainers;
using Encore.BL.Security;
using Encore.BL.Validation;
using Encore.Auditor;
using Encore.BL.Validation.Interface;
using Encore.BL.DeviceDefinition.Parser;
using Encore.BL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Entity.EntitySettingDefinition;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.DataContainers.People;
using Encore.DI;
using Encore.Exception;
using Encore.MediaController.Common;
using Encore.DAL.Interface;
using Encore.DAL.Interface.Prescription;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Obtedex.HL7.HL7Encore.DAL.Interface;
using Encore.Logger;
using Encore.Utilities;

namespace Encore.BL.Facades
{
    /// <summary>
    /// Static facade over the prescription business objects. Most public members first check a
    /// SecurityFacade permission and throw SecurityException naming the current principal when it
    /// is missing. Methods that use a business object set or load its Data before using it.
    /// </summary>
    public static class PrescriptionsFacade
    {
        /// <summary>
        /// [ThreadStatic] gives each thread its own business object, so a request on one thread
        /// cannot overwrite another thread's Data. Such fields take no initializer, because it
        /// would run on one thread only. The properties below create each instance lazily instead.
        /// </summary>
        [ThreadStatic]
        private static IMaskPrescription _maskPrescriptionBO;
        [ThreadStatic]
        private static IHumidifierPrescription _humidifierPrescriptionBO;
        [ThreadStatic]
        private static IAccessoryPrescription _accessoryPrescriptionBO;
        [ThreadStatic]
        private static IDeviceRxBO _deviceRxBO;
        /// <summary>
        /// Created from DI the first time a thread uses it, then reused for every later call on
        /// that thread. Each call must therefore set or load Data before relying on it.
        /// </summary>
        private static IDeviceRxBO DeviceRxBO
        {
            get
            {
                if (_deviceRxBO == null)
                {
                    _deviceRxBO = (IDeviceRxBO)DIContext.GetObject("DeviceRxBO");
                }
                return _deviceRxBO;
            }
        }

        private static IMaskPrescription MaskPrescriptionBO
        {
            get
            {
                if (_maskPrescriptionBO == null)
                {
                    _maskPrescriptionBO = (IMaskPrescription)DIContext.GetObject("MaskPrescription");
                }
                return _maskPrescriptionBO;
            }
        }
        private static IAccessoryPrescription AccessoryPrescriptionBO
        {
            get
            {
                if (_accessoryPrescriptionBO == null)
                {
                    _accessoryPrescriptionBO = (IAccessoryPrescription)DIContext.GetObject("AccessoryPrescription");
                }
                return _accessoryPrescriptionBO;
            }
        }
        private static IHumidifierPrescription HumidifierPrescriptionBO
        {
            get
            {
                if (_humidifierPrescriptionBO == null)
                {
                    _humidifierPrescriptionBO = (IHumidifierPrescription)DIContext.GetObject("HumidifierPrescription");
                }
                return _humidifierPrescriptionBO;
            }
        }          
        /// <summary>
        /// Unlike the business objects, the data-access objects are resolved once in the static
        /// initializer and shared by all threads. A DI failure here surfaces as
        /// TypeInitializationException on first use of the class, and it persists for the life of
        /// the process.
        /// </summary>
        private static IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");

        private static IPatientDataAccess _patientDataAccess = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");

        #region Private Fields

        private static IHL7DataAccess _hl7DataAccess = (IHL7DataAccess)DIContext.GetObject("HL7DataAccess");

        private static IListDataAccess _listDataAccess = (IListDataAccess)DIContext.GetObject("ListDataAccess");

        private static IAccessoryPrescriptionDataAccess _accessoryPrescriptionDataAccess =
            (IAccessoryPrescriptionDataAccess)DIContext.GetObject("AccessoryPrescriptionDataAccess");

        private static IDeviceSupportDataAccess _deviceSupportDataAccess =
            (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");

        #endregion Private Fields

        #region General

        /// <summary>
        /// Converts a firmware string to it's decimal equivellent.
        /// Non numeric charactes are ignored.
        /// </summary>
        private static decimal ParseFirmwareToDecimal(string firmware)
        {
            decimal retVal = 0;
            StringBuilder sbFirmware = new StringBuilder();
            // firmware must not be null, because iterating a null string throws. Only characters
            // that Utility.IsNumeric accepts, plus '.', are kept. If it accepts digits only,
            // "V2.05b" becomes "2.05".
            foreach (char letter in firmware)
            {
                if (Utility.IsNumeric(letter) || letter == '.')
                {
                    sbFirmware.Append(letter);
                }
            }
            // en-US fixes '.' as the decimal separator whatever the thread's culture is.
            CultureInfo enUSCulture = new CultureInfo("en-US");
            // Only a decimal point is allowed, so no sign or group separator is accepted. Text
            // with two points, such as "1.2.3", fails to parse, and TryParse then leaves 0, which
            // is also the result for empty input.
            decimal.TryParse(sbFirmware.ToString(), NumberStyles.AllowDecimalPoint,
                enUSCulture.NumberFormat, out retVal);

            return retVal;
        }

        /// <summary>
        /// Gets the firmware from last patient data download.
        /// </summary>
        /// <param name="deviceCode">The device code.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <returns>
        /// The firmware.
        /// </returns>
        public static decimal GetFrimwareFromLastPatientDownload(string deviceCode, int patientID)
        {
            // A DeviceDefinitionBO is built here only to reach its firmware lookup for this
            // patient.
            DeviceDefinitionBO deviceDefinitionBO = new DeviceDefinitionBO(new DeviceUIPrescriptionDefinition(), string.Empty, patientID);
            return deviceDefinitionBO.GetPatientDownloadFirmware(deviceCode);
        }

        /// <summary>
        /// Gets what the firmware should be from the equipment tracking table based on the serial number.
        /// </summary>
        /// <param name="deviceSerailNumber">The device serial number.</param>
        /// <returns>The firmware.</returns>
        public static decimal GetFirmwareFromSerialNumber(string deviceSerailNumber)
        {
            ITherapyDeviceDataAccess idda = (ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess");
            DeviceStatusDataContainer deviceStatus = idda.GetDeviceStatusBySerialNumber(deviceSerailNumber);

            // A serial number with no status row yields 0, the same value as an unparsable
            // firmware string, so callers cannot tell the two cases apart.
            if (deviceStatus != null)
                return ParseFirmwareToDecimal(deviceStatus.DeviceFirmwareVersion);

            return 0.0m;
        }

        /// <summary>
        /// Retrieves current device rx based on interaction guid
        /// </summary>
        /// <param name="interactionGuid">interactionGuid</param>
        /// <returns>DeviceRxData</returns>
        public static DeviceRxData GetCurrentDevicePrescription(Guid interactionGuid)
        {
            // Loads into the thread's shared DeviceRxBO, replacing any Data an earlier call on
            // this thread left there.
            DeviceRxBO.LoadByInteractionGuid(interactionGuid);

            return DeviceRxBO.Data;
        }

        /// <summary>
        /// Updates the prescription type.
        /// </summary>
        /// <param name="interactionGuid">interactionGuid</param>
        /// <param name="rxType">The type of rx to update to.</param>
        public static void UpdatePrescriptionTpye(Guid interactionGuid, PrescriptionTypes rxType)
        {
            // The load must come first. The type is then changed on the loaded Data and written
            // through InsertPrescriptionHistory.
            DeviceRxBO.LoadByInteractionGuid(interactionGuid);
            DeviceRxBO.Data.PrescriptionType = rxType;
            DeviceRxBO.InsertPrescriptionHistory();
        }

        /// <summary>
        /// Determines whether [is valid serial number] [the specified device serial number].
        /// </summary>
        /// <param name="deviceSerialNumber">The device serial number.</param>
        /// <param name="serialNumberType">The serial number type to validate against. If null, use the default.</param>
        /// <returns>
        /// <c>true</c> if [is valid serial number] [the specified device serial number]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidSerialNumber(string deviceSerialNumber, string serialNumberType)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            //Build Validator
            ISerialNumberValidator validator = (ISerialNumberValidator)DIContext.GetObject("SerialNumberValidator" + serialNumberType);

            //Validate
            ValidationResults results = validator.Validate(deviceSerialNumber);

            return results.IsValid;
        }

        /// <summary>
        /// Determines whether [is valid Q-Series serial number] [the specified device serial number].
        /// </summary>
        /// <param name="deviceSerialNumber">The device serial number.</param>
        /// <returns>
        /// <c>true</c> if [is valid Q-Series serial number] [the specified device serial number]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidQSeriesSerialNumber(string deviceSerialNumber)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }
            // The same permission is checked again inside IsValidSerialNumber.
            return (IsValidSerialNumber(deviceSerialNumber, "QSeries"));
        }  

        #endregion General

        #region HumidifierPrescription

        /// <summary>
        /// Retrieves current humidifier prescription
        /// </summary>
        /// <returns>HumidifierPrescriptionData</returns>
        public static HumidifierPrescriptionData GetCurrentHumidifierPrescription(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("HumidifierPrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Loads into the thread's shared humidifier business object and returns its Data.
            HumidifierPrescriptionBO.LoadByPatientID(patientID);

            return HumidifierPrescriptionBO.Data;
        }
     
        /// <summary>
        /// Validates the prescription.
        /// </summary>
        /// <param name="humidifierPrescription">The humidifier prescription.</param>
        /// <returns>A ValidationResults object populated with validation info</returns>
        public static ValidationResults ValidatePrescription(HumidifierPrescriptionData humidifierPrescription)
        {
            if (!SecurityFacade.IsAuthorized("HumidifierPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Validation runs against whatever Data holds, so Data is assigned first.
            // ValidationResults reflects only the last assignment made on this thread.
            HumidifierPrescriptionBO.Data = humidifierPrescription;

            return HumidifierPrescriptionBO.ValidationResults;
        }
        
        /// <summary>
        /// Saves the prescription.
        /// </summary>
        /// <param name="humidifierPrescription">The humidifier prescription.</param>
        /// <param name="validationResults">The variable that will hold any validation errors</param>
        /// <param name="update">If this is an update of an existing prescription, set to true</param>
        /// <returns>True if save sucessfull</returns>
        public static bool SavePrescription(HumidifierPrescriptionData humidifierPrescription,
            out ValidationResults validationResults, bool update)
        {
            if (!SecurityFacade.IsAuthorized("HumidifierPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            HumidifierPrescriptionBO.Data = humidifierPrescription;

            bool saveSuccessful = false;
            //save here
            validationResults = HumidifierPrescriptionBO.Save();
            // Success means only that Save returned valid results. A failed validation comes back
            // through validationResults and does not throw.
            saveSuccessful = validationResults.IsValid;

            // Audit entries are written only after a successful save. update selects the edit
            // action over the new-Rx action. Each entry looks up the patient's company and office
            // with separate data-access calls.
            if (saveSuccessful)
            {
                //AUDIT LOG HERE
                if (update)
                {
                    AuditBL.LogAudit(Encore.DataContainers.UserAction.SaveHumidifierRxEdit, GetPatientCompanyID(humidifierPrescription.PatientID), GetOfficeIDFromPatient(humidifierPrescription.PatientID), 0, humidifierPrescription.PatientID, string.Empty);
                }
                else
                {
                    AuditBL.LogAudit(Encore.DataContainers.UserAction.SaveHumidifierRx, GetPatientCompanyID(humidifierPrescription.PatientID), GetOfficeIDFromPatient(humidifierPrescription.PatientID), 0, humidifierPrescription.PatientID, string.Empty);
                }
            }

            return saveSuccessful;
        }

        /// <summary>
        /// Gets a list of all humidifiers
        /// </summary>
        /// <returns>List of humidifier id/name pairs</returns>
        public static IList<EncorePair<int, string>> GetAllHumidifiers()
        {
            if (!SecurityFacade.IsAuthorized("HumidifierPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // The list is scoped to the current user's company, and it requires the Edit
            // permission rather than View.
            return _listDataAccess.GetAllHumidifiers(SecurityFacade.CurrentUserCompanyID);
        }

        #endregion HumidifierPrescription

        #region MaskPrescription

        /// <summary>
        /// Retrieves current Mask prescription
        /// </summary>
        /// <returns>MaskPrescriptionData</returns>
        public static MaskPrescriptionData GetCurrentMaskPrescription(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("MaskPrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            MaskPrescriptionBO.LoadByPatientID(patientID);
            return MaskPrescriptionBO.Data;
        }

        /// <summary>
        /// Validates the prescription.
        /// </summary>
        /// <param name="maskPrescription">The Mask prescription.</param>
        /// <returns>A ValidationResults object populated with validation info</returns>
        public static ValidationResults ValidatePrescription(MaskPrescriptionData maskPrescription)
        {
            if (!SecurityFacade.IsAuthorized("MaskPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Data must be assigned before reading ValidationResults, because the results are
            // computed from it.
            MaskPrescriptionBO.Data = maskPrescription;

            return MaskPrescriptionBO.ValidationResults;
        }


        /// <summary>
        /// Saves the prescription.
        /// </summary>
        /// <param name="maskPrescription">The Mask prescription.</param>
        /// <param name="validationResults">The variable that will hold any validation errors</param>
        /// <returns>True if save sucessfull</returns>
        public static bool SavePrescription(MaskPrescriptionData maskPrescription,
            out ValidationResults validationResults, bool update)
        {
            if (!SecurityFacade.IsAuthorized("MaskPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            MaskPrescriptionBO.Data = maskPrescription;

            bool saveSuccessful = false;
            //save here
            validationResults = MaskPrescriptionBO.Save();
            // A save with invalid results returns false without an audit entry.
            saveSuccessful = validationResults.IsValid;

            if (saveSuccessful)
            {
                int currentDoctorID = GetCurrentUserID();
                //AUDIT LOG HERE
                if (update)
                {
                    AuditBL.LogAudit(Encore.DataContainers.UserAction.SaveMaskRxEdit, GetPatientCompanyID(maskPrescription.PatientID), GetOfficeIDFromPatient(maskPrescription.PatientID), 0, maskPrescription.PatientID, string.Empty);
                }
                else
                {
                    AuditBL.LogAudit(Encore.DataContainers.UserAction.SaveMaskRx, GetPatientCompanyID(maskPrescription.PatientID), GetOfficeIDFromPatient(maskPrescription.PatientID), 0, maskPrescription.PatientID, string.Empty);
                }
            }

            return saveSuccessful;
        }

        /// <summary>
        /// Gets a list of all Masks
        /// </summary>
        /// <returns>List of mask id/name pairs</returns>
        public static IList<EncorePair<int, string>> GetAllMasks()
        {
            if (!SecurityFacade.IsAuthorized("MaskPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Scoped to the current user's company, like the humidifier list. It requires Edit
            // rather than View.
            return _listDataAccess.GetAllMasks(SecurityFacade.CurrentUserCompanyID);
        }

        #endregion MaskPrescription  

        #region Accessory

        /// <summary>
        /// Gets the current accessory prescriptions.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <returns>List of accessory prescription data</returns>
        public static IList<AccessoryPrescriptionData> GetCurrentAccessoryPrescriptions(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("AccessoryPrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Reads straight from data access, so no business object or thread state is touched.
            return _accessoryPrescriptionDataAccess.LoadByPatientID(patientID);
        }
        /// <summary>
        /// Validates the prescription.
        /// </summary>
        /// <param name="accessoryPrescription">The accessory prescription.</param>
        /// <returns>A ValidationResults object populated with validation info</returns>
        public static ValidationResults ValidatePrescription(AccessoryPrescriptionData accessoryPrescription)
        {
            if (!SecurityFacade.IsAuthorized("AccessoryPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Assign Data first; the results come from the last Data set on this thread.
            AccessoryPrescriptionBO.Data = accessoryPrescription;

            return AccessoryPrescriptionBO.ValidationResults;
        }
        /// <summary>
        /// Saves the prescription.
        /// </summary>
        /// <param name="accessoryPrescription">The accessory prescription.</param>
        /// <param name="validationResults">The variable that will hold any validation errors</param>
        /// <returns>True if save sucessfull</returns>
        public static bool SavePrescription(AccessoryPrescriptionData accessoryPrescription,
            out ValidationResults validationResults)
        {
            if (!SecurityFacade.IsAuthorized("AccessoryPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            AccessoryPrescriptionBO.Data = accessoryPrescription;

            bool saveSuccessful = false;
            //save here
            validationResults = AccessoryPrescriptionBO.Save();
            saveSuccessful = validationResults.IsValid;

            // Accessories use a single audit action, since this save has no update flag to tell
            // edits from new prescriptions.
            if (saveSuccessful)
            {
                //AUDIT LOG HERE
                AuditBL.LogAudit(Encore.DataContainers.UserAction.SaveAccessoryRx, GetPatientCompanyID(accessoryPrescription.PatientID), GetOfficeIDFromPatient(accessoryPrescription.PatientID), 0, accessoryPrescription.PatientID, string.Empty);
            }

            return saveSuccessful;

        }
        /// <summary>
        /// Gets a list of all accessories.
        /// </summary>
        /// <returns>List of accessory id/name pairs</returns>
        public static IList<EncorePair<int, string>> GetAllAccessories()
        {
            if (!SecurityFacade.IsAuthorized("AccessoryPrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Scoped to the current user's company, and requires Edit rather than View.
            return _listDataAccess.GetAllAccessories(SecurityFacade.CurrentUserCompanyID);
        }
        #endregion Accessory

        #region Device Prescription

        /// <summary>
        /// Gets whether a device is capable of the given feature for the patient.
        /// </summary>
        /// <param name="deviceCode">The device that is being filtered.</param>
        /// <param name="deviceFeatureID">The device feature to lookup.</param>
        /// <param name="patientID">The patient that is being looked up.</param>
        /// <returns></returns>
        public static bool GetPatientDeviceCapable(string deviceCode, string deviceFeatureID, int patientID)
        {
            // Never throws. A missing feature returns false and logs at info level. Any exception
            // returns false and logs a warning naming the device, patient and feature.
            bool retVal = false;
            try
            {
                ITherapyDeviceDataAccess idda = (ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess");
                IDictionary<string, bool> deviceFlags = idda.GetDeviceCapableFlagsForPatient(deviceCode, patientID);
                if (deviceFlags.ContainsKey(deviceFeatureID))
                {
                    retVal = deviceFlags[deviceFeatureID];
                }
                else
                {
                    Log.LogInfo(string.Format("Looking for a device feature {0} that doesn't exist.", deviceFeatureID));
                }
            }
            catch (System.Exception ex)
            {
                Log.LogWarn(string.Format("Error determining if the deivce {0}, for patient {1} is capable of feature {2}.", deviceCode, patientID, deviceFeatureID), ex, typeof(PrescriptionsFacade));
            }

            return retVal;
        }

        /// <summary>
        /// Gets the prescribed device firmware.
        /// </summary>
        /// <param name="deviceCode">The device code.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <returns>The firmware of the device</returns>
        public static decimal GetPatientDownloadFirmware(string deviceCode, int patientID)
        {
            // Returns 0 when the firmware text is unparsable or when any step throws, including on
            // a null firmware string. Errors are logged, not rethrown.
            decimal firmware = 0;
            try
            {
                ITherapyDeviceDataAccess idda = (ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess");
                string firmwareString = idda.GetPatientDeviceFirmware(deviceCode, patientID);

                StringBuilder sbFirmware = new StringBuilder();
                // The filtering and parsing match ParseFirmwareToDecimal: only IsNumeric
                // characters and '.' survive, then the text is parsed as en-US with a decimal
                // point only. Keep the two in step.
                foreach (char letter in firmwareString)
                {
                    if (Utility.IsNumeric(letter) || letter == '.')
                    {
                        sbFirmware.Append(letter);
                    }
                }

                CultureInfo enUSCulture = new CultureInfo("en-US");
                decimal.TryParse(sbFirmware.ToString(), NumberStyles.AllowDecimalPoint,
                    enUSCulture.NumberFormat, out firmware);
            }
            catch (System.Exception e)
            {
                Log.LogError("Error getting the device firmware.", e, MethodBase.GetCurrentMethod().DeclaringType);
            }
            return firmware;
        }

        /// <summary>
        /// Determines whether the device that is being prescribed is support in the users country.
        /// </summary>
        /// <param name="deviceCode">The device is being prescribed.</param>
        /// <returns>
        /// If supported, true; otherwise, false.
        /// </returns>
        public static bool DeviceSupportedInCurrentCompanyCountry(string deviceCode)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // The direct cast throws InvalidCastException when the identity is not an
            // EncoreIdentity, unlike the 'as' checks used elsewhere in this class.
            return _deviceSupportDataAccess.GetDeviceSupportedInCompanyCountry(
                deviceCode, ((EncoreIdentity)Thread.CurrentPrincipal.Identity).CompanyId);
        }

        /// <summary>
        /// Gets the auto trial status.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns>A device status data container.</returns>
        public static DeviceStatusDataContainer GetAutoTrialStatus(string serialNumber)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            ITherapyDeviceDataAccess idda = (ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess");
            // Same lookup as GetFirmwareFromSerialNumber, but it returns the whole status row,
            // which can be null when the serial number is unknown.
            return idda.GetDeviceStatusBySerialNumber(serialNumber);
        }

        /// <summary>
        /// Gets the mode and mode attribute for the given DBID.
        /// </summary>
        /// <param name="DBID">The settings DBID.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="modeAttribute">The mode attribute.</param>
        public static void GetModeAndModeAttributeFromDBID(int DBID, out string mode, out string modeAttribute)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));

            _deviceSupportDataAccess.GetModeAndModeAttributeFromDBID(DBID, out mode, out modeAttribute);
        }

        /// <summary>
        /// Gets the device string from the DBID
        /// </summary>
        /// <param name="DBID">the settings DBID.</param>
        /// <returns>The device string(ex ResMed25).</returns>
        public static string GetDeviceFromDBID(int DBID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));

            return _deviceSupportDataAccess.GetDeviceFromDBID(DBID);
        }

        /// <summary>
        /// Gets the device DBID from the device code.
        /// </summary>
        /// <param name="device">The device code.</param>
        /// <returns></returns>
        public static int GetDeviceDBIDFromDeviceCode(string device)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));

            return _deviceSupportDataAccess.GetDeviceDBIDFromDeviceCode(device);
        }

        /// <summary>
        /// Gets device information
        /// </summary>
        /// <param name="deviceCode">The device code.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="deleted">Determines if device is deleted.</param>
        /// <param name="enalbed">Determines if device is enabled.</param>
        public static void GetDeviceInfo(string deviceCode, out int deviceID, out bool deleted, out bool enalbed)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));

            _deviceSupportDataAccess.GetDeviceEnabledInformation(deviceCode, out deviceID, out deleted, out enalbed);
        }

        /// <summary>
        /// Gets the current circuit types with translations for the "Device Circuits" for each company.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        /// Returns a list of key value pair(string, string) 
        /// where the key(first) string is the circuit type and the value(second) is the translation
        /// </returns>
        public static IList<KeyValuePair<string, string>> GetSupportedCircuitTypes(string device)
        {
            // Defaults to the thread's UI culture, so the translation language follows the calling
            // thread.
            return GetSupportedCircuitTypes(device, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Gets the circuit types and translations for the "Device Circuits" for each company.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Returns a list of key value pair(string, string) 
        /// where the key(first) string is the circuit type and the value(second) is the translation
        /// </returns>
        public static IList<KeyValuePair<string, string>> GetSupportedCircuitTypes(string device, CultureInfo culture)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));

            IList<string> circuitTypes = DeviceDefinitionUtilities.GetCircuitTypes(device);
            // GetTranslations(culture) makes its own DevicePrescription.View check, so callers
            // need both Edit and View.
            Dictionary<string, string> translations = GetTranslations(culture);

            IList<KeyValuePair<string, string>> toReturn = new List<KeyValuePair<string, string>>();
            string translation;
            foreach (string circuit in circuitTypes)
            {
                // A circuit type with no translation is shown by its raw code. The order follows
                // GetCircuitTypes.
                if (!translations.TryGetValue(circuit, out translation))
                    translation = circuit;

                toReturn.Add(new KeyValuePair<string, string>(circuit, translation));
            }
            return toReturn;
        }

        /// <summary>
        /// Retrieves current device prescription
        /// </summary>
        /// <returns>DeviceRxData</returns>
        public static DeviceRxData GetCurrentDevicePrescription(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Replaces the Data left in the thread's shared DeviceRxBO.
            DeviceRxBO.LoadByPatientID(patientID);

            return DeviceRxBO.Data;
        }

        /// <summary>
        /// Gets the valid transport media.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public static IList<MCTransportTypes> GetValidTransportMedia(string device)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // A new DeviceRxBO is used here, so the thread's shared instance and its Data are left
            // untouched.
            IDeviceRxBO deviceRx = new Encore.BL.TherapyData.DeviceRxBO();
            return deviceRx.GetValidTransportMedia(device);
        }

        /// <summary>
        /// Validates the prescription.
        /// </summary>
        /// <param name="devicePrescription">The device prescription.</param>
        /// <returns>A ValidationResults object populated with validation info</returns>
        public static ValidationResults ValidatePrescription(DeviceRxData devicePrescription)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Assign Data first; ValidationResults is computed from it.
            DeviceRxBO.Data = devicePrescription;

            return DeviceRxBO.ValidationResults;
        }


        /// <summary>
        /// Determines whether the specified device Rx is vaild for delivery.
        /// </summary>
        /// <param name="devicePrescription">The device Rx.</param>
        /// <returns>True if able to be sent to a device, 
        /// false if corrupted or if any setting has an invalid value.</returns>
        public static bool PrescriptionVaildForDelivery(DeviceRxData devicePrescription)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Requires only the View permission, yet it still replaces the thread's DeviceRxBO
            // Data.
            DeviceRxBO.Data = devicePrescription;

            bool datavalid = false;
            // Corruption is checked first, and && skips IsValid for corrupted data. Either failure
            // returns false.
            if (!DeviceRxBO.CheckIfCorrupted() && DeviceRxBO.Data.IsValid)
            {
                datavalid = true;
            }
            return datavalid;
        }

        /// <summary>
        /// Check the validity of the given device prescription.
        /// </summary>
        /// <param name="devicePrescription">The device prescription.</param>
        /// <param name="isValid">The out flag to set to whether it's valid.</param>
        /// <param name="isCorrupted">The out flag to set to whether it's corrupted.</param>
        public static void CheckPrescriptionValidity(DeviceRxData devicePrescription, out bool isValid,
            out bool isCorrupted)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            DeviceRxBO.Data = devicePrescription;

            // Both flags are always set, unlike PrescriptionVaildForDelivery, which stops at the
            // first failure.
            isValid = DeviceRxBO.Data.IsValid;
            isCorrupted = DeviceRxBO.CheckIfCorrupted();
        }

        /// <summary>
        /// Saves the prescription.
        /// </summary>
        /// <param name="devicePrescription">The device prescription.</param>
        /// <param name="validationResults">The variable that will hold any validation errors</param>
        /// <param name="update">If this is an update of an existing prescription, set to true</param>
        /// <param name="clearTherapyDataWarning">Flag that's set to true if a warning should be displayed to the user.</param>
        /// <returns>True if save sucessfull</returns>
        public static bool SavePrescription(DeviceRxData devicePrescription,
            out ValidationResults validationResults, bool update, out bool clearTherapyDataWarning)
        {
            bool resetModem;
            // Convenience overload that discards the resetModem flag reported by the save.
            return SavePrescription(devicePrescription, out validationResults, 
                update, out resetModem, out clearTherapyDataWarning);
        }

        /// <summary>
        /// Saves the prescription.
        /// </summary>
        /// <param name="devicePrescription">The device prescription.</param>
        /// <param name="validationResults">The variable that will hold any validation errors</param>
        /// <param name="update">If this is an update of an existing prescription, set to true</param>
        /// <param name="resetModem">Flag that indicates whether the modem should be reset.</param>
        /// <param name="clearTherapyDataWarning">Flag that's set to true if a warning should be displayed to the user.</param>
        /// <returns>True if save sucessfull</returns>
        public static bool SavePrescription(DeviceRxData devicePrescription,
            out ValidationResults validationResults, bool update, out bool resetModem, out bool clearTherapyDataWarning)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            DeviceRxBO.Data = devicePrescription;

            bool saveSuccessful = false;
            //save here.
            validationResults = DeviceRxBO.Save(out resetModem, out clearTherapyDataWarning);
            // Save also reports, through its out parameters, whether the modem should be reset and
            // whether to warn about clearing therapy data. Both are passed on whether or not
            // validation passed.
            saveSuccessful = validationResults.IsValid;

            // Audit entries are written only after a successful save. update selects the edit
            // action over the new-Rx action.
            if (saveSuccessful)
            {
                //AUDIT LOG HERE
                if (update)
                {
                    AuditBL.LogAudit(Encore.DataContainers.UserAction.SaveDeviceRxEdit, GetPatientCompanyID(devicePrescription.PatientID), GetOfficeIDFromPatient(devicePrescription.PatientID), 0, devicePrescription.PatientID, string.Empty);
                }
                else
                {
                    AuditBL.LogAudit(Encore.DataContainers.UserAction.SaveDeviceRx, GetPatientCompanyID(devicePrescription.PatientID), GetOfficeIDFromPatient(devicePrescription.PatientID), 0, devicePrescription.PatientID, string.Empty);
                }
            }

            return saveSuccessful;
        }

        /// <summary>
        /// Updates the device equipment.
        /// </summary>
        /// <param name="devicePrescription">The device prescription.</param>
        /// <returns>
        /// Returns true if device equipment was successfully updated.
        /// </returns>
        public static bool UpdateDeviceEquipment(DeviceRxData devicePrescription)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            bool success = true;

            if (success)
            {
                //AUDIT LOG HERE
            
                AuditBL.LogAudit(Encore.DataContainers.UserAction.UpdateDeviceEquipment, GetPatientCompanyID(devicePrescription.PatientID), GetOfficeIDFromPatient(devicePrescription.PatientID), 0, devicePrescription.PatientID, string.Empty);
            }

            return success;
        }



        /// <summary>
        /// Sends the device prescription to media.
        /// </summary>
        /// <param name="devicePrescription">The device prescription.</param>
        /// <param name="mediaDescriptor">Contains media type and drive letter (if usb)</param>
        /// <param name="keepPrescriptionOnMediaAfterDelivery">If it is true, prescription should be keep after delivery</param>
        /// <returns>The status of the media operation</returns>
        public static MediaControllerStatus SendPrescriptionToMedia(DeviceRxData devicePrescription,
             MediaDescriptor mediaDescriptor, bool keepPrescriptionOnMediaAfterDelivery)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            MediaControllerStatus status = MediaControllerStatus.None;
            DeviceRxBO.Data = devicePrescription;

            //sendToMedia here  
            status = DeviceRxBO.SendToMedia(mediaDescriptor, keepPrescriptionOnMediaAfterDelivery);

            //AUDIT LOG HERE do this here because if not successful then has little meaning (ie Write to CF failed because CF not plugged in)
            UserAction action = UserAction.SendRxToWriteDevice;
            // Com, and any media type not listed, keep the default SendRxToWriteDevice action.
            switch (mediaDescriptor.TransportMedia)
            {
                case MCTransportTypes.CF:
                    action = UserAction.SendRxToCompactFlash;
                    break;
                case MCTransportTypes.Com:
                    action = UserAction.SendRxToWriteDevice;
                    break;
                case MCTransportTypes.USB:
                    action = UserAction.SendRxToUSB;
                    break;
                case MCTransportTypes.Internet:
                    action = UserAction.SendRxToInternet;
                    break;
                default:
                    break;
            }

            // The action is chosen whatever the outcome, but only a Succeeded status is audited.
            if (status == MediaControllerStatus.Succeeded)
            {
                AuditBL.LogAudit(action, GetPatientCompanyID(devicePrescription.PatientID), GetOfficeIDFromPatient(devicePrescription.PatientID), 0, devicePrescription.PatientID, string.Empty);
            }

            return status;
        }

        /// <summary>
        /// Sends the Rx outside Encore.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        public static void SendDeviceRxOutsideEncore(int patientID)
        {
            // Loads the patient's current Rx into the thread's shared DeviceRxBO before sending,
            // replacing its Data.
            DeviceRxBO.LoadByPatientID(patientID);
            DeviceRxBO.SendRxOutsideEncore();
        }

        /// <summary>
        /// This returns the encoded device settings for the given prescription data
        /// </summary>
        /// <param name="data">The device prescription data</param>
        /// <param name="transportMedia">The transport media (internet, write device) to get the settings from</param>
        /// <param name="keepPrescriptionOnMediaAfterDelivery">Whether the prescription should remain on media (for example internet prescriptions)</param>
        /// <returns>A list of all the settings (including calculated settings) given a patient rx</returns>
        public static List<Setting> GetEncodedDeviceRxSettings(DeviceRxData data,
                MCTransportTypes transportMedia, bool keepPrescriptionOnMediaAfterDelivery)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            DeviceRxBO.Data = data;
            // GetEncodedSettings takes the keep flag before the transport media, the reverse of
            // this method's parameter order.
            return DeviceRxBO.GetEncodedSettings(keepPrescriptionOnMediaAfterDelivery, transportMedia);
        }

        /// <summary>
        /// This returns the encoded device settings given a PatientID
        /// </summary>
        /// <param name="patientID">Patient ID Database field</param>
        /// <param name="transportMedia">The transport media (internet, write device) to get the settings from</param>
        /// <param name="keepPrescriptionOnMediaAfterDelivery">Whether the prescription should remain on media (for example internet prescriptions)</param>
        /// <returns>A list of all the settings (including calculated settings) given a patient rx</returns>
        public static List<Setting> GetEncodedDeviceRxSettings(int patientID, MCTransportTypes transportMedia,
            bool keepPrescriptionOnMediaAfterDelivery)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Same as the overload above, but the Rx is loaded for the patient instead of supplied
            // by the caller.
            DeviceRxBO.LoadByPatientID(patientID);
            return DeviceRxBO.GetEncodedSettings(keepPrescriptionOnMediaAfterDelivery, transportMedia);
        }

        /// <summary>
        /// Gets the support therapy modes for a device category
        /// </summary>
        /// <param name="deviceCategory">the device category to get modes for</param>
        /// <returns>a list of Value/Translation pairs</returns>
        public static IList<KeyValuePair<string, string>> GetTherapyModes(string deviceCategory)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            IList<string> modes = _deviceSupportDataAccess.GetTherapyModes(deviceCategory);
            //Hard coding these for now because all the trials are in the unit not their parent mode 
            //Remove them if they exist in the modes list
            const string forceBiLevelTrialMode = "BiLevelTrial";
            const string autoBiLevelTrialMode = "AutoBiLevelTrial";
            // Both trial modes are always removed by this overload. IList.Remove returns false
            // without error when a mode is absent, and it removes only the first occurrence.
            modes.Remove(forceBiLevelTrialMode);
            modes.Remove(autoBiLevelTrialMode);

            // GetTranslations needs View, which this method has already checked.
            Dictionary<string, string> translations = GetTranslations(Thread.CurrentThread.CurrentUICulture);

            IList < KeyValuePair<string, string> > toReturn = new List<KeyValuePair<string, string>>();
            string translation;
            foreach (string mode in modes)
            {
                // A mode with no translation is shown by its raw code. The data-access order is
                // kept.
                if (!translations.TryGetValue(mode, out translation))
                    translation = mode;

                toReturn.Add(new KeyValuePair<string, string>(mode, translation));
            }

            return toReturn;
        }

        /// <summary>
        /// Gets the therapy modes.
        /// </summary>
        /// <param name="deviceCategory">The device category.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <returns></returns>
        public static IList<KeyValuePair<string, string>> GetTherapyModes(string deviceCategory, int patientID)
        {
            return GetTherapyModes(deviceCategory, Thread.CurrentThread.CurrentUICulture, patientID);
        }

        /// <summary>
        /// Gets the therapy modes.
        /// </summary>
        /// <param name="deviceCategory">The device category.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <returns></returns>
        public static IList<KeyValuePair<string, string>> GetTherapyModes(string deviceCategory, CultureInfo culture, int patientID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            IList<string> modes = _deviceSupportDataAccess.GetTherapyModes(deviceCategory);

            //Remove bilevel trial modes if BL Trial is NOT currently set in any of the modes or has ended.
            bool forceBLTrial;
            DateTime forceStartDate;
            bool? autoBLTrial;
            _patientDataAccess.GetPatientBiLevelTrialStatuses(patientID, out forceBLTrial,
                out forceStartDate, out autoBLTrial);

            // Trial modes are pruned only when neither trial is active, and a null auto-trial
            // status counts as inactive. When either trial is active, every mode from data access
            // is kept.
            if (!forceBLTrial && (autoBLTrial == null || autoBLTrial == false))
            {
                // This load replaces the thread's DeviceRxBO Data with the patient's current Rx.
                DeviceRxBO.LoadByPatientID(patientID);
                DeviceRxData deviceRxData = DeviceRxBO.Data;
                //Hard coding these for now because all the trials are in the unit not their parent mode 
                //Remove them if they exist in the modes list
                const string forceBiLevelTrialMode = "BiLevelTrial";
                const string autoBiLevelTrialMode = "AutoBiLevelTrial";

                // A saved Rx (ID above 0) with at least one settings entry keeps the trial mode it
                // is in now. Only the first entry's "Mode" is consulted.
                if (deviceRxData.ID > 0 && deviceRxData.DeviceRxSettings.Count >= 1)
                {                        
                    string currentMode = deviceRxData.DeviceRxSettings[0]["Mode"].CurrentValue.ToString();
                    // The comparison ignores case. For example, a current mode of "bilevelTrial"
                    // keeps "BiLevelTrial" and removes "AutoBiLevelTrial", while "CPAP" removes
                    // both.
                    if (String.Compare(currentMode, forceBiLevelTrialMode, true) != 0)
                        modes.Remove(forceBiLevelTrialMode);
                    if (String.Compare(currentMode, autoBiLevelTrialMode, true) != 0)
                        modes.Remove(autoBiLevelTrialMode);
                }
                else
                {
                    // With no saved Rx, or no settings entry, neither trial mode can be current,
                    // so both are removed.
                    modes.Remove(forceBiLevelTrialMode);
                    modes.Remove(autoBiLevelTrialMode); 
                }
            }

            // Translation falls back to the raw mode and keeps the data-access order.
            Dictionary<string, string> translations = GetTranslations(culture);

            IList<KeyValuePair<string, string>> toReturn = new List<KeyValuePair<string, string>>();
            string translation;
            foreach (string mode in modes)
            {
                if (!translations.TryGetValue(mode, out translation))
                    translation = mode;

                toReturn.Add(new KeyValuePair<string, string>(mode, translation));
            }

            return toReturn;
        }

        /// <summary>
        /// This returns the possible modes for the given device.
        /// </summary>
        /// <param name="deviceID">A device's code.</param>
        /// <returns>A list of key-value pairs.  Where each pair contains a mode string and its translation</returns>
        /// <example>
        /// DeviceDefinitionBO.GetDeviceModes("ResMedS8ElitevPAPIIBilevelSTAndST");
        /// This returns
        /// [ <CPAP, カタカナ>, <AutoCPAP, カタカナ>, <BiLevelTrial, カタカナ>, <BiLevelT, カタカナ>,
        ///   <BiLevelS, カタカナ>, <BiLevelST, カタカナ>, <AutoBiLevelTrial, カタカナ>,
        ///   <AutoBiLevelT, カタカナ>, <AutoBiLevelS, カタカナ>, <AutoBiLevelST, kantanka>, <PC_AC, kantanka> ]
        /// </example>
        public static IList<KeyValuePair<string, string>> GetTherapyModesForDevice(string deviceID)
        {
            return GetTherapyModesForDevice(deviceID, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// This returns the possible modes for the given device.
        /// </summary>
        /// <param name="deviceID">A device's code.</param>
        /// <param name="culture">The department's culture.</param>
        /// <returns>A list of key-value pairs.  Where each pair contains a mode string and its translation</returns>
        /// <example>
        /// DeviceDefinitionBO.GetDeviceModes("ResMedS8ElitevPAPIIBilevelSTAndST");
        /// This returns
        /// [ <CPAP, カタカナ>, <AutoCPAP, カタカナ>, <BiLevelTrial, カタカナ>, <BiLevelT, カタカナ>,
        ///   <BiLevelS, カタカナ>, <BiLevelST, カタカナ>, <AutoBiLevelTrial, カタカナ>,
        ///   <AutoBiLevelT, カタカナ>, <AutoBiLevelS, カタカナ>, <AutoBiLevelST, kantanka>, <PC_AC, kantanka> ]
        /// </example>
        public static IList<KeyValuePair<string, string>> GetTherapyModesForDevice(string deviceID, CultureInfo culture)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // A null circuit type is passed. Per the examples above, the circuit-specific
            // overloads can return fewer modes.
            IList<string> modes = DeviceDefinitionUtilities.GetUnitModes(deviceID, null);
            Dictionary<string, string> translations = GetTranslations(culture);

            IList<KeyValuePair<string, string>> toReturn = new List<KeyValuePair<string, string>>();
            string translation;
            foreach (string mode in modes)
            {
                // A mode with no translation is shown by its raw code.
                if (!translations.TryGetValue(mode, out translation))
                    translation = mode;

                toReturn.Add(new KeyValuePair<string, string>(mode, translation));
            }
            
            return toReturn;
        }

        /// <summary>
        /// This returns the possible modes for the given device.
        /// </summary>
        /// <param name="deviceID">A device's code.</param>
        /// <param name="circuitType">The circuit type.</param>
        /// <returns>A list of key-value pairs.  Where each pair contains a mode string and its translation</returns>
        /// <example>
        /// DeviceDefinitionBO.GetDeviceModes("ResMedS8ElitevPAPIIBilevelSTAndST", "Single");
        /// This returns
        /// [ <CPAP, カタカナ>, <AutoCPAP, カタカナ>, <BiLevelTrial, カタカナ>, <BiLevelT, カタカナ>,
        ///   <BiLevelS, カタカナ>, <BiLevelST, カタカナ>, <AutoBiLevelTrial, カタカナ>,
        ///   <AutoBiLevelT, カタカナ>, <AutoBiLevelS, カタカナ>, <AutoBiLevelST, kantanka> 
        /// Note this is missing PC_AC because it is inactive by default
        /// </example>
        public static IList<KeyValuePair<string, string>> GetTherapyModesForDevice(string deviceID, string circuitType)
        {
            return GetTherapyModesForDevice(deviceID, circuitType, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// This returns the possible modes for the given device.
        /// </summary>
        /// <param name="deviceID">A device's code.</param>
        /// <param name="circuitType">The circuit type.</param>
        /// <param name="culture">Department's culture.</param>
        /// <returns>A list of key-value pairs.  Where each pair contains a mode string and its translation</returns>
        /// <example>
        /// DeviceDefinitionBO.GetDeviceModes("ResMedS8ElitevPAPIIBilevelSTAndST", "Single");
        /// This returns
        /// [ <CPAP, カタカナ>, <AutoCPAP, カタカナ>, <BiLevelTrial, カタカナ>, <BiLevelT, カタカナ>,
        ///   <BiLevelS, カタカナ>, <BiLevelST, カタカナ>, <AutoBiLevelTrial, カタカナ>,
        ///   <AutoBiLevelT, カタカナ>, <AutoBiLevelS, カタカナ>, <AutoBiLevelST, kantanka> 
        /// Note this is missing PC_AC because it is inactive by default
        /// </example>
        public static IList<KeyValuePair<string, string>> GetTherapyModesForDevice(string deviceID, string circuitType, CultureInfo culture)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // The circuit type narrows the modes returned by GetUnitModes.
            IList<string> modes = DeviceDefinitionUtilities.GetUnitModes(deviceID,circuitType);
            Dictionary<string, string> translations = GetTranslations(culture);

            IList<KeyValuePair<string, string>> toReturn = new List<KeyValuePair<string, string>>();
            string translation;
            foreach (string mode in modes)
            {
                if (!translations.TryGetValue(mode, out translation))
                    translation = mode;

                toReturn.Add(new KeyValuePair<string, string>(mode, translation));
            }

            return toReturn;
        }

        /// <summary>
        /// This returns the possible mode attributes given the mode name and the device
        /// </summary>
        /// <param name="modeID">the mode name to get the attributes for</param>
        /// <param name="deviceID">the device to get the attributes for</param>
        /// <returns>the list of possible mode attributes</returns>
        public static IList<KeyValuePair<string, string>> GetSupportedModeAttributes(string modeID, string deviceID)
        {
            // The permission is checked here and again in the four-argument overload.
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // Circuit type is required, NA may be an unused Circuit type but must be passed
            return GetSupportedModeAttributes(modeID, deviceID, "NA");
        }

        /// <summary>
        /// This returns the possible mode attributes given the mode name and the device
        /// </summary>
        /// <param name="modeID">the mode name to get the attributes for</param>
        /// <param name="deviceID">the device to get the attributes for</param>
        /// <returns>the list of possible mode attributes</returns>
        public static IList<KeyValuePair<string, string>> GetSupportedModeAttributes(string modeID, string deviceID, string circuitType)
        {
            return GetSupportedModeAttributes(modeID, deviceID, circuitType, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// This returns the possible mode attributes given the mode name and the device
        /// </summary>
        /// <param name="modeID">the mode name to get the attributes for</param>
        /// <param name="deviceID">the device to get the attributes for</param>
        /// <param name="circuitType">the circuit Type text</param>
        /// <param name="culture">Department's Culture</param>
        /// <returns>the list of possible mode attributes</returns>
        public static IList<KeyValuePair<string, string>> GetSupportedModeAttributes(string modeID, string deviceID, string circuitType, CultureInfo culture)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            Dictionary<string, string> translations = GetTranslations(culture);
            // Attributes come from the unit definition for this device, circuit type and mode. The
            // data-access order is kept through translation.
            IList<string> modeAttributes = DeviceDefinitionUtilities.GetUnitModeAttributes(deviceID, circuitType, modeID);

            IList<KeyValuePair<string, string>> toReturn = new List<KeyValuePair<string, string>>();
            string translation;
            foreach (string modeAttribute in modeAttributes)
            {
                if (!translations.TryGetValue(modeAttribute, out translation))
                    translation = modeAttribute;

                toReturn.Add(new KeyValuePair<string, string>(modeAttribute, translation));
            }

            return toReturn;
        }

        /// <summary>
        /// Gets the supported device.
        /// </summary>
        /// <param name="modeID">The mode ID.</param>
        /// <param name="deviceCategory">The device category.</param>
        /// <param name="deviceSupportsDualMode">If true the device supports dual mode.</param>
        /// <param name="sortByUserDefinedOrder">If true will sort by the user defined order</param>
        /// <returns></returns>
        public static IList<KeyValuePair<string, string>> GetSupportedDevice(string modeID,
            string deviceCategory, bool deviceSupportsDualMode, bool sortByUserDefinedOrder)
        {
            return GetSupportedDevice(modeID, deviceCategory, deviceSupportsDualMode,
                    Thread.CurrentThread.CurrentUICulture, sortByUserDefinedOrder);
        }

        /// <summary>
        /// Gets the supported device.
        /// </summary>
        /// <param name="modeID">The mode ID.</param>
        /// <param name="deviceCategory">The device category.</param>
        /// <param name="deviceSupportsDualMode">If true the device supports dual mode.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="sortByUserDefinedOrder">If true will sort by the user defined order</param>
        /// <returns></returns>
        public static IList<KeyValuePair<string, string>> GetSupportedDevice(string modeID,
            string deviceCategory, bool deviceSupportsDualMode, CultureInfo culture, bool sortByUserDefinedOrder)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            Dictionary<string, string> translations = GetTranslations(culture);
            // The order comes from data access, including the user-defined order when
            // sortByUserDefinedOrder is true, and translation keeps it.
            IList<string> devices = _deviceSupportDataAccess.GetSupportedDevice(modeID, deviceCategory,
                deviceSupportsDualMode, sortByUserDefinedOrder);

            IList<KeyValuePair<string, string>> toReturn = new List<KeyValuePair<string, string>>();
            string translation;
            foreach (string device in devices)
            {
                if (!translations.TryGetValue(device, out translation))
                    translation = device;

                toReturn.Add(new KeyValuePair<string, string>(device, translation));
            }

            return toReturn;
        }

        /// <summary>
        /// This returns a dictionary of translations for the current UI culture.
        /// </summary>
        /// <returns>The word(from device code) to translate, the translated text</returns>
        public static Dictionary<string, string> GetTranslations()
        {
            // Requires View. The Edit-guarded methods above also reach this check through
            // GetTranslations(culture).
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            return DeviceDefinitionUtilities.GetTranslations(Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Returns a dictionary of preferred-language translations.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetTranslations(CultureInfo culture)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            return DeviceDefinitionUtilities.GetTranslations(culture);
        }

        /// <summary>
        /// Requires Edit and returns the media list straight from data access.
        /// </summary>
        public static IList<MCTransportTypes> GetValidMediaForDevice(string deviceID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            return _deviceSupportDataAccess.GetValidMediaForDevice(deviceID);
        }

        /// <summary>
        /// Gets the device UI presentation rules.
        /// </summary>
        /// <param name="modeID">The mode ID.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="modeAttributeID">The mode attribute ID.</param>
        /// <param name="circuitTypeID">The circuit type ID.</param>
        /// <returns></returns>
        public static RuleSet GetDeviceUIPresentationRules(string modeID, string deviceID,
            string modeAttributeID, string circuitTypeID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            RuleSet deviceRules = DeviceDefinitionUtilities.GetDeviceUIPresentationRules(deviceID, circuitTypeID, modeID, modeAttributeID);

            // The PCM serial number rule is added only for an EncoreIdentity.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            if (identity != null)
            {
                AppConfigFacade apcf = AppConfigFacade.Factory();

                // The setting is requested as in effect for the company. The filter below then
                // keeps only an entry held at company level, so a value in effect from any other
                // level is ignored.
                List<SettingDefinition> settingDefinitionList = new List<SettingDefinition> { EntitySettingDefinitions.PCMDeviceSNRequired };
                EntitySettings entitySettings = apcf.GetEntitySettingsInEffectForCompany(settingDefinitionList, identity.CompanyId);
                EntitySetting iser = entitySettings.FirstOrDefault(s => ((s.Definition == EntitySettingDefinitions.PCMDeviceSNRequired) && (s.Level == EntityHierarchyLevel.Company)));

                // A missing company-level entry, or a false value, leaves the rules as loaded.
                if (iser != null && iser.GetValue<bool>())
                {
                    // The condition and statements are parsed against DeviceDefinitionBO.
                    // GetIsSerialNumberValid, SetSaveAble and SetSerialNumber must remain members
                    // of that type under these names, or parsing fails at run time rather than at
                    // compile time.
                    RuleType ruleType = new RuleType(typeof (DeviceDefinitionBO));
                    RuleParser ruleParser = new RuleParser(ruleType.Type);                  
                    string name = "Serial Number Changed PCM Check";
                    string condition = "GetIsSerialNumberValid()";
                    string onTrue = "SetSaveAble(true); SetSerialNumber(true)";                  
                    // Both outcomes call SetSerialNumber(true). Only saveability depends on the
                    // serial number being valid.
                    string onFalse = "SetSaveAble(false); SetSerialNumber(true)";
                    string description = "SerialNumber.CurrentValue";
                    // This block is repeated in GetDeviceUIRXDefinition; keep the two in step.
                    Rule serialNumberRule = new Rule(name, ruleParser.ParseCondition(condition), ruleParser.ParseStatementList(onTrue), ruleParser.ParseStatementList(onFalse));
                    serialNumberRule.Description = description;
                    serialNumberRule.Priority = 0;
                    deviceRules.Rules.Add(serialNumberRule);                
                }
            }

            return deviceRules;
        }

        /// <summary>
        /// Gets the device UI prescription definition.
        /// </summary>
        /// <param name="modeID">The mode ID.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="modeAttributeID">The mode attribute ID.</param>
        /// <param name="circuitTypeID">The circuit type ID.</param>
        /// <returns></returns>
        public static DeviceUIPrescriptionDefinition GetDeviceUIRXDefinition(string modeID,
            string deviceID, string modeAttributeID, string circuitTypeID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            DeviceUIPrescriptionDefinition deviceDefinition = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO),
                deviceID, circuitTypeID, modeID, modeAttributeID);

            // Same company-level PCMDeviceSNRequired test as in GetDeviceUIPresentationRules.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;

            if (identity != null)
            {
                AppConfigFacade apcf = AppConfigFacade.Factory();

                List<SettingDefinition> settingDefinitionList = new List<SettingDefinition> { EntitySettingDefinitions.PCMDeviceSNRequired };
                EntitySettings entitySettings = apcf.GetEntitySettingsInEffectForCompany(settingDefinitionList, identity.CompanyId);
                EntitySetting iser = entitySettings.FirstOrDefault(s => ((s.Definition == EntitySettingDefinitions.PCMDeviceSNRequired) && (s.Level == EntityHierarchyLevel.Company)));
         
                if (iser != null && iser.GetValue<bool>())
                {
                    // Besides the rule, the definition is marked as always requiring a serial
                    // number, which GetDeviceUIPresentationRules does not do.
                    deviceDefinition.SerialNumberRequired = true;
                    deviceDefinition.SerialNumberAlwaysRequired = true;                  
                    RuleType ruleType = new RuleType(typeof(DeviceDefinitionBO));
                    RuleParser ruleParser = new RuleParser(ruleType.Type);
                    string name = "Serial Number Changed PCM Check";                 
                    string condition = "GetIsSerialNumberValid()";
                    string onTrue = "SetSaveAble(true); SetSerialNumber(true)";                  
                    string onFalse = "SetSaveAble(false); SetSerialNumber(true)";
                    string description = "SerialNumber.CurrentValue";

                    Rule serialNumberRule = new Rule(name, ruleParser.ParseCondition(condition), ruleParser.ParseStatementList(onTrue), ruleParser.ParseStatementList(onFalse));
                    serialNumberRule.Description = description;
                    serialNumberRule.Priority = 0;
                    deviceDefinition.DevicePresentetionRules.Rules.Add(serialNumberRule);                                          
                }
            }

            return deviceDefinition;
        }

        /// <summary>
        /// A convenience method that returns the proper initial Rx structure.
        /// </summary>
        /// <param name="modeID">The device's mode ID.</param>
        /// <param name="deviceID">The device's device ID. (Usually this is its "code", something like
        /// ResMedS8ElitevPAPIIBilevelSTAndST)</param>
        /// <param name="modeAttributeID">The device's mode attribute ID.</param>
        /// <param name="circuitTypeID">The device's circuit type.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <returns></returns>
        public static DeviceUIPrescriptionDefinition GetInitialDeviceUIRxDefinition(string modeID,
            string deviceID, string modeAttributeID, string circuitTypeID, int patientID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // GetDeviceUIRXDefinition repeats the View check and may add the serial number rule
            // before the rules run below.
            DeviceUIPrescriptionDefinition toReturn = GetDeviceUIRXDefinition(modeID, deviceID, modeAttributeID,
                circuitTypeID);

            DeviceDefinitionBO definitionBO = new DeviceDefinitionBO(toReturn);
            definitionBO.PatientID = patientID;
            definitionBO.RunPresentationRules(true);
            toReturn = definitionBO.DeviceDefinition;

            // Changed is cleared only after the rules have run, so the values the rules set count
            // as the starting state rather than as edits. If this ran before RunPresentationRules,
            // settings the rules touch could still be flagged as changed.
            foreach (DeviceDisplaySettingGroup group in toReturn.DisplaySettingsGroups.Values)
            {
                foreach (DeviceDisplaySetting setting in group.DisplaySettings)
                {
                    setting.Changed = false;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Updates the device definition with data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="definition">The definition.</param>
        /// <param name="rank">The rank.</param>
        /// <param name="editing">If true, allow editing</param>
        /// <returns></returns>
        public static DeviceUIPrescriptionDefinition UpdateDeviceDefWithData(DeviceRxData data, 
            DeviceUIPrescriptionDefinition definition, int rank, bool editing)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            // The last constructor argument is the inverse of editing.
            DeviceDefinitionBO bo = new DeviceDefinitionBO(data, definition, rank, !editing);

            if (editing)
            {
                // When editing, the rules run with true and the user's access level for this
                // patient is then applied. ProcessSecurity sees the state the rules produced.
                // Viewing runs the rules with false and applies no access level.
                bo.RunPresentationRules(true);
                AccessLevelTypes userAccessLevel = PatientFacade.Factory().
                    GetUserAccessLevelByPatientID(Thread.CurrentPrincipal.Identity.Name, data.PatientID);
                bo.ProcessSecurity(userAccessLevel);
            }
            else
            {
                bo.RunPresentationRules(false);
            }

            return bo.DeviceDefinition;
        }

        #endregion Device Prescription

        #region Misc Utilites

        /// <summary>
        /// Gets the patient time zone offset.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        public static EncoreTimeZone PatientTimeZoneOffset(int patientID)
        {
            return _officeDataAccess.GetTzOffsetByPatient(patientID);
        }

        /// <summary>
        /// Gets the name of the patient by GUID.
        /// </summary>
        /// <param name="patientGuid"></param>
        /// <returns></returns>
        public static string GetPatientNameByGuid(Guid patientGuid)
        {
            // The detail lookup is made under the current principal's name.
            int patientID = _patientDataAccess.GetPatientIDByGuid(patientGuid);
            string username = Thread.CurrentPrincipal.Identity.Name;
            Patient pt = _patientDataAccess.GetPatientDetail(patientID, username);

            // The placeholders are replaced by first and last name, separated by one space.
            return pt.AssociatedPerson.GetFullName("%FirstName% %LastName%");
        }

        /// <summary>
        /// Converts to local time.
        /// </summary>
        /// <param name="utcDateTime">The UTC date time.</param>
        /// <param name="tzoffset">The tzoffset.</param>
        /// <returns></returns>
        public static DateTime ConvertToLocalTime(DateTime utcDateTime, double tzoffset)
        {
            return Utility.ToLocalTime(utcDateTime, tzoffset);
        }

        /// <summary>
        /// Gets the patient GUID from id.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <returns></returns>
        public static Guid GetPatientGuidFromId(int patientID)
        {
            string username = Thread.CurrentPrincipal.Identity.Name;
            Patient pt = _patientDataAccess.GetPatientDetail(patientID, username);
            // The detail lookup is made under the current principal's name.
            return pt.PatientGuid;
        }

        /// <summary>
        /// Checks whether the company for the current user has HL7 or not.
        /// </summary>
        /// <returns></returns>
        public static bool SystemHasHL7Enabled()
        {
            // Without an EncoreIdentity, the HL7 settings for company 0 are read.
            EncoreIdentity euid = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int CompanyID = 0;

            if (euid != null)
            {
                CompanyID = euid.CompanyId;
            }

            HL7Settings setting = _hl7DataAccess.GetHL7Settings(CompanyID);

            return setting.HL7Enabled;
        }

        /// <summary>
        /// Determines whether the specified patient is linked to Sleepmapper.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <returns>
        /// <c>true</c> if the patient is linked to Sleepmapper; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPatientLinkedtoSleepMapper(int patientID)
        {
            // The detail lookup is made under the current principal's name.
            Patient patient = _patientDataAccess.GetPatientDetail(patientID, Thread.CurrentPrincipal.Identity.Name);

            return patient.PCMLink;
        }

        /// <summary>
        /// Getting the active order for a patient
        /// </summary>
        /// <param name="patientID">The patient ID to get the active order for.</param>
        /// <returns>The active HL7Order for the patient</returns>
        public static HL7Order GetActiveOrder(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }
            // The active order is resolved in two steps: its ID first, then the order itself.
            int id = _hl7DataAccess.GetActiveOrder(patientID);
            return  _hl7DataAccess.GetOrder(id);
        }

        /// <summary>
        /// Gets the deviceMediaClass for a given device ID
        /// </summary>
        /// <param name="deviceID">The device ID to get the device media class for.</param>
        /// <returns>DeviceMediaClass</returns>
        public static DeviceMediaClass GetDeviceMediaClassByDeviceID(int deviceID)
        {
            if (!SecurityFacade.IsAuthorized("InitializeMedia.View"))
            {
                throw new SecurityException(String.Format("{0} not authorized to access this method.", Thread.CurrentPrincipal.Identity.Name));
            }

            return _deviceSupportDataAccess.GetDeviceMediaClassByDeviceID(deviceID);
        }

        /// <summary>
        /// Gets the office ID from patient.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <returns></returns>
        private static int GetOfficeIDFromPatient(int patientID)
        {
            // The patient ID is passed as the person ID.
            return _officeDataAccess.GetOfficeIdByPersonId(patientID);
        }

        /// <summary>
        /// Gets the company ID from patient.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <returns></returns>
        private static int GetPatientCompanyID(int patientID)
        {
            return _patientDataAccess.GetPatientCompanyId(patientID);
        }

        /// <summary>
        /// Gets the current user ID.
        /// </summary>
        /// <returns></returns>
        private static int GetCurrentUserID()
        {
            // Returns 0 when the principal's identity is not an EncoreIdentity.
            int userID = 0;
            EncoreIdentity eid = System.Threading.Thread.CurrentPrincipal.Identity as Encore.DataContainers.Security.EncoreIdentity;
            if (eid != null)
            {
                userID = eid.UserId;
            }
            return userID;
        }

        #endregion Misc Utilites
    }
}
