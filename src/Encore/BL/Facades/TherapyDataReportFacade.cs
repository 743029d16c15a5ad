/*
 * Builds the settings for a therapy data report, wraps the report logic built from them, and
 * answers report queries: pattern-of-use days, summary statistics, waveform, oximetry and no-data
 * days, and CSV export. Each public static Factory overload, and ProcessReferralPatientData, calls
 * one private constructor. The patient-based constructors gather entity settings, demographics,
 * inactive days, patient-entered compliance, the summarized view and device details from other
 * facades and data access. The other constructors take data the caller already has. Each
 * constructor fills or takes a settings object and then tries to build _reportLogic from it. If
 * that fails, the error is logged rather than thrown. The ReportLogic property retries the build
 * on first use, and every query except GetDataForCSVReport, which takes its own report logic, goes
 * through that property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zentevik.Obtedex.ActiveReports.Therapy;
using Zentevik.Obtedex.ActiveReports.DataContainers;
using Zentevik.Obtedex.TherapyParsing.Main;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Encore.Utilities;
using Encore.DataContainers.Entity;
using Encore.BL.DataParsing;
using Encore.DataContainers.Security;
using System.Threading;
using Encore.BL.Summarization.PTD.View;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using System.IO;
using Encore.DI;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.People;
using Encore.DataContainers.BusinessUnits;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.BL.Device;
using SettingDefinition = Encore.DataContainers.Entity.EntitySettingDefinition.SettingDefinition;
using Encore.Logger;

namespace Encore.BL.Facades
{
    using Exception = System.Exception;

    /// <summary>
    /// Class for implemeting interactions with the BL for Therapy Summary Report
    /// </summary>
    public class TherapyDataReportFacade : IDisposable
    {
        /// <summary>
        /// Only the patient/date constructor uses these two bounds. It clamps the caller's range
        /// into them, so a start earlier than _minimumSelectionDate becomes that value and an end
        /// later than _maximumSelectionDate becomes that value. For example, a caller passing
        /// DateTime.MinValue and DateTime.MaxValue to mean all data gets these two bounds instead.
        /// </summary>
        private readonly DateTime _minimumSelectionDate = new DateTime(1900, 1, 1);
        private readonly DateTime _maximumSelectionDate = new DateTime(2099, 12, 31);
        
        /// <summary>
        /// Default number of detail days. It is the optional default of the patient/date
        /// constructor and the MaxDetailDays value that ProcessReferralPatientData puts in its
        /// report parameters.
        /// </summary>
        private const int MAX_DISPLAY_DAYS_DEFAULT = 7;

        /// <summary>
        /// The patient/date constructor fills this inline instance without replacing it. Every
        /// other constructor assigns either a new TherapyReportSettings or one supplied by the
        /// caller.
        /// </summary>
        private TherapyReportSettings _reportSettings = new TherapyReportSettings();
        /// <summary>
        /// This can be null after construction when TherapyDataReportLogic's constructor threw,
        /// because each constructor catches and logs that error. The ReportLogic property then
        /// builds it on first access. Dispose sets it back to null.
        /// </summary>
        private TherapyDataReportLogic _reportLogic;

        /// <summary>
        /// The optional parameters let several Factory overloads share this constructor. When
        /// minHoursPerDay or useUKFeatureNHSNumber is null, the value from the patient's entity
        /// settings is kept. When includeInactiveDays is false, the patient's inactive days go into
        /// InactiveDays and are handed to the view.
        /// </summary>
        private TherapyDataReportFacade(string softwareVersion,
                                        int patientID,
                                        DateTime startDate,
                                        DateTime endDate,
                                        bool reportComplianceByBlowerTime = false,
                                        int maxDetailDays = MAX_DISPLAY_DAYS_DEFAULT,
                                        bool includeInactiveDays = false,
                                        int? minHoursPerDay = null,
                                        bool? useUKFeatureNHSNumber = null)
        {
            // This must run first. It sets MinimumComplianceHours and UseNHSNumber from the
            // patient's entity settings, and the two optional overrides below only take effect
            // because they are applied afterwards.
            LoadEntitySettings(patientID);

            if (minHoursPerDay != null)
            {
                // Overrides the entity setting. For example, an entity setting of 4 with
                // minHoursPerDay 6 gives 6, while a null minHoursPerDay leaves 4.
                _reportSettings.MinimumComplianceHours = minHoursPerDay.Value;
            }

            if (useUKFeatureNHSNumber != null)
            {
                // Same pattern as the minimum hours. A null argument keeps the UseNHSNumber value
                // loaded by LoadEntitySettings.
                _reportSettings.UseNHSNumber = useUKFeatureNHSNumber.Value;
            }

            // No country is passed here, so IsOfficeInternational reads the office country from
            // the current thread's identity.
            _reportSettings.IsOfficeInternational = IsOfficeInternational();

            // GetPatientData sets _reportSettings.Patient. GetPatientReportedCompliance and
            // GetDeviceTypeAndModel read that object's time zone offset and start-of-day hour, so
            // this call has to come before both of them.
            GetPatientData(patientID);
            // InactiveDays has to be filled before the view is built, because
            // PatientSummarizedTherapyDataViewing.View receives that list as an argument.
            GetExcludedAndInactiveDays(patientID, includeInactiveDays);
            GetPatientReportedCompliance(patientID);

            // From here on, the clamped values are used for the view, the device lookup and the
            // stored selection, not the caller's originals.
            DateTime reportStartDate = startDate < _minimumSelectionDate ? _minimumSelectionDate : startDate;
            DateTime reportEndDate = endDate > _maximumSelectionDate ? _maximumSelectionDate : endDate;

            PatientSummarizedTherapyDataView view;
            // Builds the summarized therapy view for the clamped range, passing the InactiveDays
            // list prepared above. The view comes back through the out parameter and is stored in
            // the settings for the report logic.
            PatientSummarizedTherapyDataViewing.View(patientID,
                                                        new EncoreDay(reportStartDate),
                                                        new EncoreDay(reportEndDate),
                                                        _reportSettings.InactiveDays,
                                                        out view);
            _reportSettings.View = view;

            // Requests waveforms for the view's days. This constructor uses the overload without
            // arguments. The interaction constructor passes the interaction ID, and the PTD-based
            // constructors pass the PTD.
            WaveFormView waveFormView = new WaveFormView(view.Day);
            waveFormView.GetWaveforms();

            // Looks up the device for the same clamped range. GetDeviceTypeAndModel turns the
            // range into UTC bounds at the patient's start-of-day hour.
            GetDeviceTypeAndModel(patientID, reportStartDate, reportEndDate);

            // All of these values are assigned before TherapyDataReportLogic is constructed below,
            // which receives this settings object.
            _reportSettings.SoftwareVersion = softwareVersion;
            _reportSettings.MaxDisplayDays = maxDetailDays;
            _reportSettings.ReportComplianceByBlowertime = reportComplianceByBlowerTime;
            _reportSettings.SelectionEnd = reportEndDate;
            _reportSettings.SelectionStart = reportStartDate;

            // If the report logic constructor throws, the error is logged and the facade is still
            // created, with _reportLogic null. The next ReportLogic access tries again without a
            // catch, so the same kind of failure would then reach that caller.
            try
            {
                _reportLogic = new TherapyDataReportLogic(_reportSettings);
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }            
        }

        /// <summary>
        /// Builds a report for one interaction. The patient is found from the interaction ID, and
        /// the view, waveforms and device data are taken for that interaction. No selection dates
        /// are set, and inactive days are passed to the view in InactiveDays.
        /// </summary>
        private TherapyDataReportFacade(string softwareVersion,
                                        int interactionID,
                                        bool reportComplianceByBlowerTime,
                                        int maxDetailDays)
        {
            // Replaces the inline settings instance with a fresh one before anything is loaded
            // into it.
            _reportSettings = new TherapyReportSettings();

            // The data access object is resolved by name from the DI context and cast to the
            // interface. The patient ID found through it drives every load below.
            ITherapyDataAccess therapyDataAccess = (ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess");
            int patientID = therapyDataAccess.GetPatientIDByInteraction(interactionID);

            // Follows the same order as the patient/date constructor: entity settings first, then
            // patient data, then compliance, which needs the patient's time zone offset.
            LoadEntitySettings(patientID);
            _reportSettings.IsOfficeInternational = IsOfficeInternational();

            GetPatientData(patientID);
            // Passing false puts each inactive day into InactiveDays, the list handed to the view
            // below, and adds no DateTime.MinValue marker.
            GetExcludedAndInactiveDays(patientID, false);
            GetPatientReportedCompliance(patientID);

            PatientSummarizedTherapyDataView view;
            // This View overload takes the interaction ID instead of a date range, together with
            // the InactiveDays list.
            PatientSummarizedTherapyDataViewing.View(patientID, interactionID, _reportSettings.InactiveDays, out view);
            _reportSettings.View = view;

            WaveFormView waveFormView = new WaveFormView(view.Day);
            waveFormView.GetWaveforms(interactionID);

            // Device details come from the interaction through PatientTherapyDataManagementFacade,
            // not from the UTC date window used by GetDeviceTypeAndModel.
            _reportSettings.DeviceData = PatientTherapyDataManagementFacade.GetDeviceTypeAndModel(interactionID);
            _reportSettings.SoftwareVersion = softwareVersion;
            _reportSettings.MaxDisplayDays = maxDetailDays;
            _reportSettings.ReportComplianceByBlowertime = reportComplianceByBlowerTime;

            try
            {
                _reportLogic = new TherapyDataReportLogic(_reportSettings);
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }
        }

        /// <summary>
        /// Used when the PTD, view, demographics and device data are already in hand. Nothing is
        /// read from the patient or entity settings here, and SelectionStart and SelectionEnd are
        /// left unset.
        /// </summary>
        private TherapyDataReportFacade(string softwareVersion,
                                        PatientTherapyDeviceData ptd,
                                        PatientSummarizedTherapyDataView view,
                                        PatientDemographics patDemographics,
                                        DeviceData deviceData,
                                        int minHoursPerDay,
                                        UnitOfPressure unitOfPressure,
                                        LeakDisplayed leakDisplayed,
                                        Country country,
                                        int maxDetailDays)
        {
            _reportSettings = new TherapyReportSettings();
            _reportSettings.SoftwareVersion = softwareVersion;

            // Waveforms are loaded from the supplied PTD rather than by date range or interaction.
            WaveFormView waveFormView = new WaveFormView(view.Day);
            waveFormView.GetWaveforms(ptd);

            _reportSettings.View = view;
            // The demographics go through the same mapping that the patient-based constructors
            // use, and the device data through PatientTherapyDataManagementFacade's mapper.
            _reportSettings.Patient = MapPatientDemographicsToPatient(patDemographics);
            _reportSettings.DeviceData = PatientTherapyDataManagementFacade.MapDeviceDataToDevice(deviceData);
            _reportSettings.MinimumComplianceHours = minHoursPerDay;
            _reportSettings.UnitOfPressure = unitOfPressure;
            _reportSettings.LeakDisplayed = leakDisplayed;
            // The country is given explicitly, so the thread identity is not consulted. Only US
            // and NA make this false.
            _reportSettings.IsOfficeInternational = IsOfficeInternational(country);
            _reportSettings.MaxDisplayDays = maxDetailDays;
            // Keeps the PTD itself in the settings so the report logic receives it together with
            // the view.
            _reportSettings.PTD = ptd;

            try
            {
                _reportLogic = new TherapyDataReportLogic(_reportSettings);
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }
        }

        /// <summary>
        /// Takes a settings object prepared by the caller and only adds the PTD and its waveforms.
        /// View must already be set, because its Day is read before anything else happens.
        /// </summary>
        private TherapyDataReportFacade(TherapyReportSettings reportSettings, PatientTherapyDeviceData ptd)
        {
            _reportSettings = reportSettings;
            _reportSettings.PTD = ptd;

            WaveFormView waveFormView = new WaveFormView(_reportSettings.View.Day);
            waveFormView.GetWaveforms(ptd);

            try
            {
                _reportLogic = new TherapyDataReportLogic(_reportSettings);
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }
        }

        /// <summary>
        /// Wraps a fully prepared settings object. No data is loaded, no waveforms are requested
        /// and nothing in the settings is changed.
        /// </summary>
        private TherapyDataReportFacade(TherapyReportSettings reportSettings)
        {
            _reportSettings = reportSettings;

            try
            {
                _reportLogic = new TherapyDataReportLogic(reportSettings);
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }
        }

        /// <summary>
        /// Works like the PTD constructor above but also stores a selection range. View is assigned
        /// first because the waveform step reads _reportSettings.View.Day.
        /// </summary>
        private TherapyDataReportFacade(string softwareVersion,
                                        PatientTherapyDeviceData ptd,
                                        PatientSummarizedTherapyDataView view,
                                        PatientDemographics patDemographics,
                                        DeviceData deviceData,
                                        int minHoursPerDay,
                                        UnitOfPressure unitOfPressure,
                                        LeakDisplayed leakDisplayed,
                                        Country country,
                                        DateTime selectionStartDate,
                                        DateTime selectionEndDate,
                                        int maxDetailDays)
        {
            _reportSettings = new TherapyReportSettings();
            _reportSettings.SoftwareVersion = softwareVersion;
            _reportSettings.View = view;

            WaveFormView waveFormView = new WaveFormView(_reportSettings.View.Day);
            waveFormView.GetWaveforms(ptd);

            _reportSettings.Patient = MapPatientDemographicsToPatient(patDemographics);
            _reportSettings.DeviceData = PatientTherapyDataManagementFacade.MapDeviceDataToDevice(deviceData);
            _reportSettings.MinimumComplianceHours = minHoursPerDay;
            _reportSettings.UnitOfPressure = unitOfPressure;
            _reportSettings.LeakDisplayed = leakDisplayed;
            _reportSettings.IsOfficeInternational = IsOfficeInternational(country);
            _reportSettings.MaxDisplayDays = maxDetailDays;
            _reportSettings.PTD = ptd;
            // The selection dates are stored as given, without the clamping that the patient/date
            // constructor applies.
            _reportSettings.SelectionStart = selectionStartDate;
            _reportSettings.SelectionEnd = selectionEndDate;

            try
            {
                _reportLogic = new TherapyDataReportLogic(_reportSettings);
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }
        }

        /// <summary>
        /// Used by callers that bundle their options in TherapyDataReportParameters, such as
        /// ProcessReferralPatientData. Each nullable option is applied only when it has a value;
        /// otherwise the value in the new TherapyReportSettings stays.
        /// </summary>
        private TherapyDataReportFacade(string softwareVersion,
                                        PatientTherapyDeviceData ptd,
                                        PatientSummarizedTherapyDataView view,
                                        DeviceData deviceData,
                                        DateTime startDate,
                                        DateTime endDate,
                                        TherapyDataReportParameters reportParams)
        {
            _reportSettings = new TherapyReportSettings();
            _reportSettings.SoftwareVersion = softwareVersion;
            _reportSettings.PTD = ptd;
            _reportSettings.SelectionStart = startDate;
            _reportSettings.SelectionEnd = endDate;
            _reportSettings.DeviceData = PatientTherapyDataManagementFacade.MapDeviceDataToDevice(deviceData);
            _reportSettings.View = view;

            WaveFormView waveFormView = new WaveFormView(view.Day);
            waveFormView.GetWaveforms(ptd);

            if (reportParams.MinimumComplianceHours.HasValue)
            {
                // The cast to int drops any fractional part the parameter carries.
                _reportSettings.MinimumComplianceHours = (int)reportParams.MinimumComplianceHours.Value;
            }

            if (reportParams.ReportComplianceByBlowerTime.HasValue)
            {
                _reportSettings.ReportComplianceByBlowertime = reportParams.ReportComplianceByBlowerTime.Value;
            }

            if (reportParams.IsPatientStuckInAutoIQTrial.HasValue)
            {
                _reportSettings.IsPatientStuckInAutoTrial = reportParams.IsPatientStuckInAutoIQTrial.Value;
            }

            if (reportParams.IsOfficeInternational.HasValue)
            {
                // ProcessReferralPatientData sets this to false, so referral reports are treated
                // as not international whatever the company's country is.
                _reportSettings.IsOfficeInternational = reportParams.IsOfficeInternational.Value;
            }

            if (reportParams.MaxDetailDays.HasValue)
            {
                _reportSettings.MaxDisplayDays = reportParams.MaxDetailDays.Value;
            }

            // These four values are copied unconditionally, so a caller that leaves them unset
            // passes their defaults through. PatientDemographics here is already the mapped
            // Patient object, not the BL container.
            _reportSettings.LeakDisplayed = reportParams.LeakDisplayed;
            _reportSettings.UnitOfPressure = reportParams.UnitOfPressure;
            _reportSettings.UnitOfTemperature = reportParams.UnitOfTemperature;
            _reportSettings.Patient = reportParams.PatientDemographics;

            try
            {
                _reportLogic = new TherapyDataReportLogic(_reportSettings);
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }
        }

        /// <summary>
        /// Used to create a report based on a referral patient's therapy data file.
        /// </summary>
        public static TherapyDataReportFacade ProcessReferralPatientData(string softwareVersion, int refPatientId, byte[] data, ReferralPatient referralPatient, double tzOffset)
        {
            // For a referral, the device details come from the referral record rather than from
            // stored device data.
            DeviceData deviceData = new DeviceData()
            {
                Model                  = referralPatient.DeviceModelNumber,
                Description            = referralPatient.DeviceDescription,
                SerialNumber           = referralPatient.DeviceSerialNumber,
                DeviceFirmwareVersion  = referralPatient.DeviceFirmwareVersion,
            };

            // Load Encore settings
            AppConfigFacade appConfigFacade = AppConfigFacade.Factory();

            // Device, Therapy and Patient settings are resolved at Company level for the current
            // identity's company. LoadEntitySettings, by contrast, resolves Device and Therapy
            // settings at Patient level.
            IList<SettingDefinition> settingDefinitions = EntitySettingDefinitions.GetDefinitionsWithAnyOfTheseDescriptors(
                EntitySettingDescriptor.Device,
                EntitySettingDescriptor.Therapy,
                EntitySettingDescriptor.Patient).ToList();

            EntitySettings entitySettings = appConfigFacade.GetEntitySettings(settingDefinitions.AsEnumerable(),
                                             EntityHierarchyLevel.Company,
                                             SecurityFacade.CurrentIdentity.CompanyId);

            // The start-of-day hour is used both when parsing the file and in the demographics
            // built below.
            int startOfDayHour = entitySettings.GetSettingByDefinition(EntitySettingDefinitions.PatientStartOfDayHour).GetValue<int>();
            // The company country is converted with ToString and stored in the demographics'
            // Country field, which MapPatientDemographicsToPatient copies into the patient and
            // office addresses.
            string countryNumericValue = SecurityFacade.CurrentIdentity.CompanyCountry.ToString();

            // Parse the PSTD file.            
            PatientSummarizedTherapyData summarizedTherapyData;
            // Parses the raw bytes with the start-of-day hour and tzOffset. The PTD is returned,
            // and the summarized data comes back through the out parameter.
            PatientTherapyDeviceData therapyDataContainer = SummarizedTherapyDataRetriever.ProcessReferralPatientData(data, startOfDayHour, tzOffset, out summarizedTherapyData);

            PatientSummarizedTherapyDataView summarizedTherapyDataView;
            // An empty inactive-day list is passed, so no day is held back from the view for a
            // referral report.
            PatientSummarizedTherapyDataViewing.View(refPatientId, summarizedTherapyData, new List<DateTime>(), out summarizedTherapyDataView);

            // This container is mapped through MapPatientDemographicsToPatient below, so only the
            // fields that the mapper reads end up in the report.
            PatientDemographics patientDemographics = new PatientDemographics()
            {
                PatientGUID = referralPatient.GUID,
                TimeZoneOffset = tzOffset,
                FirstName = referralPatient.FirstName,
                LastName = referralPatient.LastName,
                PcpFirstName = referralPatient.SleepDoctorFirstName,
                PcpLastName = referralPatient.SleepDoctorLastName,
                BirthDate = referralPatient.BirthDate,
                City = referralPatient.City,
                State = referralPatient.State,
                HomePhone = referralPatient.HomePhone,
                SleepLab = referralPatient.SleepLabName,
                Email = referralPatient.Email,
                StartOfDayHour = entitySettings.GetSettingByDefinition(EntitySettingDefinitions.PatientStartOfDayHour).GetValue<int>(),
                Country = countryNumericValue
            };

            TherapyDataReportParameters reportParams = new TherapyDataReportParameters()
            {
                PatientDemographics             = MapPatientDemographicsToPatient(patientDemographics),
                MaxDetailDays                   = MAX_DISPLAY_DAYS_DEFAULT,
                MinimumComplianceHours          = entitySettings.GetSettingByDefinition(EntitySettingDefinitions.MinHoursPerDay).GetValue<int>(),
                LeakDisplayed                   = (LeakDisplayed)entitySettings.GetSettingByDefinition(EntitySettingDefinitions.LeakDisplayed).GetValue<int>(),
                UnitOfPressure                  = (UnitOfPressure)entitySettings.GetSettingByDefinition(EntitySettingDefinitions.UnitOfPressure).GetValue<int>(),
                IsOfficeInternational           = false,
                UnitOfTemperature               = (UnitOfTemperature)entitySettings.GetSettingByDefinition(EntitySettingDefinitions.UnitOfTemperature).GetValue<int>()
            };

            // The selection covers exactly the span of data found in the file, with the times
            // dropped by .Date. For example, data from 21:40 on day D to 06:15 on day E gives a
            // selection from D 00:00 to E 00:00.
            DateTime selectionEnd = summarizedTherapyDataView.DataEndDate.Date;
            DateTime selectionStart = summarizedTherapyDataView.DataStartDate.Date;

            // The result goes through the TherapyDataReportParameters constructor, which applies
            // only the options that reportParams carries.
            return new TherapyDataReportFacade(softwareVersion, therapyDataContainer, summarizedTherapyDataView, deviceData, selectionStart, selectionEnd, reportParams);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the given patient, start and end dates and some other optional parameters.
        /// </summary>        
        public static TherapyDataReportFacade Factory(string softwareVersion,
                                                      int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      bool reportComplianceByBlowerTime,
                                                      int maxDetailDays)
        {
            // Uses the remaining optional defaults: inactive days go to InactiveDays, and minimum
            // hours and the NHS flag come from the patient's entity settings.
            return new TherapyDataReportFacade(softwareVersion,
                                               patientID,
                                               startDate,
                                               endDate,
                                               reportComplianceByBlowerTime,
                                               maxDetailDays);
        }

        public static TherapyDataReportFacade Factory(int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      int maxDetailDays)
        {
            // The named argument skips reportComplianceByBlowerTime, which keeps its default of
            // false, and the software version is empty.
            return new TherapyDataReportFacade(string.Empty,
                                               patientID,
                                               startDate,
                                               endDate,
                                               maxDetailDays: maxDetailDays);
        }

        public static TherapyDataReportFacade Factory(int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate)
        {
            // Every option takes its default: blower-time compliance off, MAX_DISPLAY_DAYS_DEFAULT
            // detail days, inactive days in InactiveDays, and entity-setting minimum hours.
            return new TherapyDataReportFacade(string.Empty,
                                               patientID,
                                               startDate,
                                               endDate);
        }
        
        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the given interaction ID and some other optional parameters.
        /// </summary> 
        public static TherapyDataReportFacade Factory(string softwareVersion, int interactionID, bool reportComplianceByBlowerTime, int maxDetailDays)
        {
            // Goes to the interaction constructor, which finds the patient from the interaction
            // ID.
            return new TherapyDataReportFacade(softwareVersion,
                                               interactionID,
                                               reportComplianceByBlowerTime,
                                               maxDetailDays);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the device's PTD and other data already retrieved from the BL.
        /// </summary>
        public static TherapyDataReportFacade Factory(string softwareVersion,
                                                      PatientTherapyDeviceData ptd,
                                                      PatientSummarizedTherapyDataView view,
                                                      PatientDemographics patDemographics,
                                                      DeviceData deviceData,
                                                      int minHoursPerDay,
                                                      UnitOfPressure unitOfPressure,
                                                      LeakDisplayed leakDisplayed,
                                                      Country country,
                                                      int maxDetailDays)
         {
            // Goes to the constructor that reads nothing from the database for demographics or
            // settings and leaves the selection dates unset.
            return new TherapyDataReportFacade(softwareVersion,
                                               ptd,
                                               view,
                                               patDemographics,
                                               deviceData,
                                               minHoursPerDay,
                                               unitOfPressure,
                                               leakDisplayed,
                                               country,
                                               maxDetailDays);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Inherited from Masterlink; used to create a report based on the given Therapy Report settings object.
        /// </summary>
        public static TherapyDataReportFacade Factory(TherapyReportSettings reportSettings)
        {
            // The settings object is used as prepared, with no loading.
            return new TherapyDataReportFacade(reportSettings);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the given the Therapy Report settings object and the PTD.
        /// </summary>
        public static TherapyDataReportFacade Factory(TherapyReportSettings reportSettings, PatientTherapyDeviceData ptd)
        {
            // The settings must already carry a View, because that constructor reads View.Day for
            // the waveforms.
            return new TherapyDataReportFacade(reportSettings, ptd);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the device's PTD and other data already retrieved from the BL. 
        /// </summary>
        public static TherapyDataReportFacade Factory(string softwareVersion,
                                                      PatientTherapyDeviceData ptd,
                                                      PatientSummarizedTherapyDataView view,
                                                      PatientDemographics patDemographics,
                                                      DeviceData deviceData,
                                                      int minHoursPerDay,
                                                      UnitOfPressure unitOfPressure,
                                                      LeakDisplayed leakDisplayed,
                                                      Country country,
                                                      DateTime selectionStartDate,
                                                      DateTime selectionEndDate,
                                                      int maxDetailDays)
        {
            // Same as the earlier PTD overload but with a selection range, which is stored without
            // clamping.
            return new TherapyDataReportFacade(softwareVersion,
                                               ptd,
                                               view,
                                               patDemographics,
                                               deviceData,
                                               minHoursPerDay,
                                               unitOfPressure,
                                               leakDisplayed,
                                               country,
                                               selectionStartDate,
                                               selectionEndDate,
                                               maxDetailDays);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the given patient, start and end dates and some other optional parameters.
        /// </summary> 
        public static TherapyDataReportFacade Factory(string softwareVersion,
                                                      int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      bool IncludeInActiveDays,
                                                      int minimumHours,
                                                      bool reportComplianceByBlowerTime,
                                                      int maxDetailDays)
        {
            // minimumHours is a plain int here, so it always overrides the patient's entity
            // setting, even when it is 0.
            return new TherapyDataReportFacade(softwareVersion,
                                               patientID,
                                               startDate,
                                               endDate,
                                               reportComplianceByBlowerTime,
                                               maxDetailDays,
                                               IncludeInActiveDays,
                                               minimumHours);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the given patient, start and end dates and some other optional parameters.
        /// </summary>   
        public static TherapyDataReportFacade Factory(string softwareVersion, int patientID, DateTime startDate, DateTime endDate,
                                                    bool includeInActiveDays,
                                                    int minimumHours,
                                                    bool reportComplianceByBlowerTime,
                                                    int maxDetailDays, bool useUKFeatureNHSNumber)
        {
            // Both minimumHours and useUKFeatureNHSNumber are non-nullable here, so both always
            // override the patient's entity settings.
            return new TherapyDataReportFacade(softwareVersion,
                                               patientID,
                                               startDate,
                                               endDate,
                                               reportComplianceByBlowerTime,
                                               maxDetailDays,
                                               includeInActiveDays,
                                               minimumHours,
                                               useUKFeatureNHSNumber);
        }

        /// <summary>
        /// Used by the QA Tool to create local therapy data reports.
        /// </summary>
        public static TherapyDataReportFacade Factory(int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      bool includeInActiveDays,
                                                      int minimumHours,
                                                      int maxDetailDays)
        {
            // The software version is empty and blower-time compliance is fixed to false. Inactive
            // days and minimum hours come from the arguments.
            return new TherapyDataReportFacade(string.Empty,
                                               patientID,
                                               startDate,
                                               endDate,
                                               false,
                                               maxDetailDays,
                                               includeInActiveDays,
                                               minimumHours);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a local report based on the given patient, start and end dates and some other optional parameters.
        /// </summary>   
        public static TherapyDataReportFacade Factory(int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      bool IncludeInActiveDays,
                                                      int minimumHours,
                                                      bool reportComplianceByBlowerTime,
                                                      int maxDetailDays)
        {
            return new TherapyDataReportFacade(string.Empty,
                                               patientID,
                                               startDate,
                                               endDate,
                                               reportComplianceByBlowerTime,
                                               maxDetailDays,
                                               IncludeInActiveDays,
                                               minimumHours);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a local report based on the given patient, start and end dates and some other optional parameters.
        /// </summary>   
        public static TherapyDataReportFacade Factory(int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      bool includeInActiveDays,
                                                      bool reportComplianceByBlowerTime,
                                                      int maxDetailDays)
        {
            // Without a minimum-hours argument, the patient's entity setting stays in effect.
            return new TherapyDataReportFacade(string.Empty,
                                               patientID,
                                               startDate,
                                               endDate,
                                               reportComplianceByBlowerTime,
                                               maxDetailDays,
                                               includeInActiveDays);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a local report based on the given patient, start and end dates and some other optional parameters.
        /// </summary>   
        public static TherapyDataReportFacade Factory(string softwareVersion,
                                                      int patientID,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      bool reportComplianceByBlowerTime,
                                                      int maxDetailDays,
                                                      bool useUKFeatureNHSNumber)
        {           
            // The named argument leaves includeInactiveDays false and minHoursPerDay null, so the
            // NHS flag is the only override applied to the entity settings.
            return new TherapyDataReportFacade(softwareVersion,
                                               patientID,
                                               startDate,
                                               endDate,
                                               reportComplianceByBlowerTime,
                                               maxDetailDays,
                                               useUKFeatureNHSNumber: useUKFeatureNHSNumber);
        }

        /// <summary>
        /// package: Therapy Data Report
        /// Used to create a report based on the device's PTD and other data already retrieved from the BL.
        /// </summary>
        public static TherapyDataReportFacade Factory(string softwareVersion,
                                                      PatientTherapyDeviceData ptd,
                                                      PatientSummarizedTherapyDataView view,
                                                      DeviceData deviceData,
                                                      DateTime startDate,
                                                      DateTime endDate,
                                                      TherapyDataReportParameters reportParams)
        {
            // All options arrive in reportParams. Dates, view and PTD are taken as given.
            return new TherapyDataReportFacade(softwareVersion,
                                               ptd,
                                               view,
                                               deviceData,
                                               startDate,
                                               endDate,
                                               reportParams);
        }

        /// <summary>
        /// Gets the report's TherapyDataReportLogic object.
        /// </summary>
        public TherapyDataReportLogic ReportLogic
        {
            get
            {
                // The logic is built lazily here when a constructor's attempt failed or after
                // Dispose cleared it. Unlike in the constructors, this attempt is not wrapped in a
                // try, so an exception reaches whoever touched the property.
                if (_reportLogic == null)
                    _reportLogic = new TherapyDataReportLogic(_reportSettings);

                return _reportLogic;
            }
        }

        /// <summary>
        /// Gets the report's settings object.
        /// </summary>
        public TherapyReportSettings ReportSettings
        {
            get { return _reportSettings; }
        }

        /// <summary>
        /// Gets or sets the report's Best30inRange date range radio button selected
        /// </summary>
        public bool IsBest30inRangeDateRange
        {
            // This property and the three below delegate straight to ReportLogic, so reading or
            // writing any of them builds the logic if it is not there yet.
            get { return ReportLogic.IsBest30inRangeDateRange; }
            set { ReportLogic.IsBest30inRangeDateRange = value; }
        }

        /// <summary>
        /// Gets or sets the report's start date of the Best30inRange date range.
        /// </summary>
        public DateTime Best30inRangeStart
        {
            get { return ReportLogic.Best30inRangeStartDate; }
            set { ReportLogic.Best30inRangeStartDate = value; }
        }

        /// <summary>
        /// Gets or sets the report's end date of the Best30inRange date range.
        /// </summary>
        public DateTime Best30inRangeEnd
        {
            get { return ReportLogic.Best30inRangeEndDate; }
            set { ReportLogic.Best30inRangeEndDate = value; }
        }

        /// <summary>
        /// Gets or sets the report's number of days for the Best30inRange date range.
        /// </summary>
        public int Best30inRangeNumberOfDays
        {
            get { return ReportLogic.Best30inRangeNumberOfDays; }
            set { ReportLogic.Best30inRangeNumberOfDays = value; }
        }

         /// <summary>
        /// package: Therapy Sleep Report
        /// Used to retrieves a list of Pattern Of Use (POU) days.
        /// </summary>
        /// <returns>A list of POU Day objects.</returns>
        public IList<POUDay> GetPOUDays()
        {
            Zentevik.Obtedex.ActiveReports.Therapy.Usage.UsageReportLogic POU = null;
            // Starts as an empty list so that something is returned even if building the usage
            // logic fails.
            IList<POUDay> pouDays = new List<POUDay>();

            try
            {
                // A new UsageReportLogic is built from ReportLogic on each call, and its POUDays
                // are returned.
                POU = new Zentevik.Obtedex.ActiveReports.Therapy.Usage.UsageReportLogic(ReportLogic);
                pouDays = POU.POUDays;
            }
            catch (Exception ex)
            {
                // On failure the empty list created above is returned. Callers then see the same
                // result as for a report with no POU days, and the error is visible only in the
                // log.
                Log.LogError("Error in getting the pattern of use days", ex, this.GetType());
            }

            return pouDays;
        }
        

        /// <summary>
        /// package: Therapy Sleep Report
        /// Used to retrieve a list of Summary Statistics.
        /// </summary>
        /// <param name="statistics">An out parameter that will contain a dictionary of Summary Statistics.</param>
        /// <returns>A Summary Statistic object.</returns>
        public SummaryStatisticsStatus GetSummaryStatistics(out IDictionary<StatisticType, ISummaryStatistic> statistics)
        {
            // Starts as the enum's zero value. It is replaced by GetClinicalStatistics' result,
            // then possibly by NeverCalculated or OK, or by Exception.
            SummaryStatisticsStatus status = 0;

            // Assigned before the try, so the out parameter already holds an empty dictionary if
            // the retriever throws straight away.
            statistics = new Dictionary<StatisticType, ISummaryStatistic>();

            try 
            { 
                // The retriever works from ReportLogic, so calling this method builds the report
                // logic if it does not exist yet.
                SummaryStatsRetrieverLogic sumStatsRetriever = new SummaryStatsRetrieverLogic(ReportLogic);

                // stat retrieval usually contains an exception. log it and pass the out parameter of the returned status.
                statistics = sumStatsRetriever.GetComplianceStats();
                IDictionary<StatisticType, ISummaryStatistic> clinicalSummaries;
                // Compliance stats are read first, then clinical stats with their own status. When
                // that status is InsufficientData or Exception, the clinical results are dropped,
                // statistics keeps only the compliance values and the status is returned
                // unchanged.
                status = sumStatsRetriever.GetClinicalStatistics(out clinicalSummaries);

                // only add sumstats is everything is A_OK!
                if (status != SummaryStatisticsStatus.InsufficientData && status != SummaryStatisticsStatus.Exception)
                {
                    // Clinical entries are merged only for types that are not already present, so
                    // on a duplicate key the compliance value wins. For example, compliance {A, B}
                    // and clinical {B, C} give {A, B from compliance, C}.
                    foreach (StatisticType st in clinicalSummaries.Keys)
                    {
                        if (!statistics.Keys.Contains(st))
                        { 
                            statistics.Add(st, clinicalSummaries[st]);
                        }
                    }

                    // There should always be at least 4 statistics returned from the Summary Stats SP 
                    // if they weren't calculated before at some point
                    if (statistics.Count == 0)
                    {
                        // Any other clinical status is replaced: NeverCalculated if neither source
                        // gave a statistic, OK otherwise.
                        status = SummaryStatisticsStatus.NeverCalculated;
                    }
                    else
                    {
                        status = SummaryStatisticsStatus.OK;
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception, statistics keeps whatever was assigned before it: either the
                // empty dictionary, or the compliance stats with part of the merge.
                status = SummaryStatisticsStatus.Exception;
                Log.LogError(ex, this.GetType());
            }

            return status;
        }

        /// <summary>
        /// package: Therapy Sleep Report
        /// Used to retrieve the days that contain waveform (flow) data.
        /// </summary>
        public IList<DateTime> GetWaveFormDataDays()
        {
            // Starts empty, so a failure before the first match returns no days.
            IList<DateTime> waveFormDays = new List<DateTime>();

            try
            {
                // if the days contain flow (i.e. 0), add them to the list, otherwise ignore.
                foreach (KeyValuePair<DateTime, List<PeriodicChannelTypes>> kvp in GetWaveFormTypesByDate())
                {
                    // GetWaveFormTypesByDate returns a SortedList, so the matching days come out
                    // in ascending date order.
                    if (kvp.Value.Contains(PeriodicChannelTypes.Flow))
                    {
                        waveFormDays.Add(kvp.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, the days collected before the exception are returned.
                Log.LogError("Error in getting the Waveform days from reportlogic object", ex, this.GetType());
            }

            return waveFormDays;
        }
        /// <summary>
        /// package: Therapy Sleep Report
        /// Used to retrieve the days that contain oximetry (SpO2) data.
        /// </summary>
        public IList<DateTime> GetOximetryDataDays()
        {
            // Unlike GetWaveFormDataDays, this method has no try/catch, so an exception from
            // ReportLogic or its waveform lookup reaches the caller.
            IList<DateTime> SPO2Days = new List<DateTime>();

            // if the days contain sp03 (i.e. 2), add them to the list, otherwise ignore.
            foreach (KeyValuePair<DateTime, List<PeriodicChannelTypes>> kvp in GetWaveFormTypesByDate())
            {
                // Uses the same date-sorted source as GetWaveFormDataDays, so the days are in
                // ascending order. A day counts when its channel list contains SPO2.
                if (kvp.Value.Contains(PeriodicChannelTypes.SPO2))
                {
                    SPO2Days.Add(kvp.Key);
                }
            }

            return SPO2Days;
        }

        /// <summary>
        /// Returns a container of all the wave form channel types by date
        /// </summary>
        /// <returns>A container of all the wave form channel types by date</returns>
        public SortedList<DateTime, List<PeriodicChannelTypes>> GetWaveFormTypesByDate()
        {
            // GetWaveFormDataDays and GetOximetryDataDays both read this, and each access goes
            // through ReportLogic, building it if needed.
            return ReportLogic.WaveFormTypesByDate;
        }

        /// <summary>
        /// package: Therapy Sleep Report
        /// Used to retrieves the list of days where no device data was present.
        /// </summary>
        /// <returns>A list of days that don't contain device data.</returns>
        public IList<DateTime> GetNoDataDays()
        {
            // Returned as is, an empty list, if building the usage logic fails.
            IList<DateTime> dnkDays = new List<DateTime>();

            try
            {
                // reportLogic always populates DNKDays, but for some reason doing a getter access inside the loop didn't work (since the property is calculated)
                Zentevik.Obtedex.ActiveReports.Therapy.Usage.UsageReportLogic touchedUsageLogic = new Zentevik.Obtedex.ActiveReports.Therapy.Usage.UsageReportLogic(ReportLogic);
                // A fresh UsageReportLogic is created on each call and its DNKDays are read once
                // from it.
                dnkDays = touchedUsageLogic.DNKDays;
            }
            catch (Exception ex)
            {
                Log.LogError("Error in constructing reportlogic object", ex, this.GetType());
            }

            return dnkDays;
        }

        #region Private Methods
        /// <summary>
        /// Loads Device and Therapy settings plus UseNHSNumber at Patient level for the given
        /// patient and copies five of them into the report settings. The patient/date constructor
        /// may then override MinimumComplianceHours and UseNHSNumber.
        /// </summary>
        private void LoadEntitySettings(int patientID)
        {
            AppConfigFacade appConfigFacade = AppConfigFacade.Factory();

            IList<SettingDefinition> settingDefinitions = EntitySettingDefinitions.GetDefinitionsWithAnyOfTheseDescriptors(EntitySettingDescriptor.Device, EntitySettingDescriptor.Therapy).ToList();
            // UseNHSNumber is appended to the descriptor-based list so that the
            // GetSettingByDefinition call for it below has a loaded value to read.
            settingDefinitions.Add(EntitySettingDefinitions.UseNHSNumber);
            EntitySettings entitySettings = appConfigFacade.GetEntitySettings(settingDefinitions.AsEnumerable(), EntityHierarchyLevel.Patient, patientID);

            _reportSettings.MinimumComplianceHours = entitySettings.GetSettingByDefinition(EntitySettingDefinitions.MinHoursPerDay).GetValue<int>();
            // The stored integers are cast straight to the enums. In C#, a number with no matching
            // member still becomes an enum value without an error.
            _reportSettings.LeakDisplayed = (LeakDisplayed)entitySettings.GetSettingByDefinition(EntitySettingDefinitions.LeakDisplayed).GetValue<int>();
            _reportSettings.UnitOfPressure = (UnitOfPressure)entitySettings.GetSettingByDefinition(EntitySettingDefinitions.UnitOfPressure).GetValue<int>();
            _reportSettings.UnitOfTemperature = (UnitOfTemperature)entitySettings.GetSettingByDefinition(EntitySettingDefinitions.UnitOfTemperature).GetValue<int>();
            _reportSettings.UseNHSNumber = entitySettings.GetSettingByDefinition(EntitySettingDefinitions.UseNHSNumber).GetValue<bool>();
        }

        /// <summary>
        /// A null argument means the office country is looked up from the current thread identity.
        /// If that identity is not an EncoreIdentity, a default Country value is used instead. The
        /// result is true for every country except US and NA.
        /// </summary>
        private bool IsOfficeInternational(Country? officeCountry = null)
        {
            if (officeCountry == null)
            {
                EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
                officeCountry = identity == null ? new Country() : identity.OfficeCountry;
            }

            return !(officeCountry == Country.US || officeCountry == Country.NA);
        }

        private void GetPatientData(int patientID)
        {
            PatientFacade patientFacade = PatientFacade.Factory();
            // This flag is set here for the patient-based constructors. The parameter-based
            // constructor takes it from IsPatientStuckInAutoIQTrial instead.
            _reportSettings.IsPatientStuckInAutoTrial = patientFacade.IsPatientStuckInAutoIQTrial(patientID);
            PatientDemographics patDemographics = patientFacade.GetPatientDemographics(patientID);

            // Report logic expects the mask description on the patient in this particular property.  
            // I could not fit in the right thing to do decided to just go after the data.
            DeviceFacade devFacade = DeviceFacade.Factory();
            // The mask list is fetched for the current principal's user name, not for the patient.
            List<GenericListItem> maskList = devFacade.GetEquipmentList(SecurityFacade.CurrentPrincipal.Identity.Name, EquipmentType.Mask);
            // The patient's mask description is kept only if it equals one of the list's DataValue
            // entries; otherwise FirstOrDefault returns null. For example, "Mask X" with the list
            // {"Mask X", "Mask Y"} stays "Mask X", while "Old mask" becomes null.
            patDemographics.CurrentMaskDescription = maskList.Select(m => m.DataValue).FirstOrDefault(m => m == patDemographics.CurrentMaskDescription);

            // Patient is set last, so the mapped object carries the adjusted mask description.
            _reportSettings.Patient = MapPatientDemographicsToPatient(patDemographics);
        }

        private void GetExcludedAndInactiveDays(int patientID, bool includeInactiveDays)
        {
            // Both lists are rebuilt from scratch on every call, dropping anything set earlier.
            _reportSettings.InactiveDays = new List<DateTime>();
            _reportSettings.ExcludedDays = new List<DateTime>();

            PatientTherapyDataFacade ptdFacade = PatientTherapyDataFacade.Factory();            
            // Each day is reduced to its Date. For example, inactive entries at 14:30 on day D and
            // 00:00 on day E become D and E.
            foreach (DateTime day in ptdFacade.GetInactiveDaysByPatient(patientID))
            {                
                // ExcludedDays always receives every inactive day, but InactiveDays receives them
                // only when includeInactiveDays is false. With true, InactiveDays ends as
                // {DateTime.MinValue} and ExcludedDays as {D, E}.
                if (!includeInactiveDays)
                {
                    _reportSettings.InactiveDays.Add(day.Date);
                }
                _reportSettings.ExcludedDays.Add(day.Date);                
            }

            // This little hack informs the report logic that there was situation where there was at least one
            // inactive day such as a filter change day that was ignored and which would mean missing compliance days
            // from the report. So the day has to be added just to indicate that more than one day should be ignored if
            // required. 
            if (includeInactiveDays)
            {
                _reportSettings.InactiveDays.Add(DateTime.MinValue);
            }
        }

        /// <summary>
        /// Builds up to three patient-entered compliance entries, in the order phone-in, VIC,
        /// VIC90, each only when its lookup returns non-null. _reportSettings.Patient must already
        /// be set, because its time zone offset is read.
        /// </summary>
        private void GetPatientReportedCompliance(int patientID)
        {
            PatientTherapyDataFacade dataFacade = PatientTherapyDataFacade.Factory();
            _reportSettings.PatientEnteredCompliance = new List<PatientEnteredComplianceData>();           

            PhoneInComplianceInteractionData phoneInData = dataFacade.GetPhoneInData(patientID);
            if (phoneInData != null)
            {                
                // The times are converted in place on the returned object using the patient's time
                // zone offset, before they are copied into the entry.
                phoneInData.InteractionTime = phoneInData.InteractionTime.ToLocalTime(_reportSettings.Patient.PatientTimeZoneOffset);
                phoneInData.TherapyStartDate = phoneInData.TherapyStartDate.ToLocalTime(_reportSettings.Patient.PatientTimeZoneOffset);
                // The phone-in entry runs from the therapy start date to the interaction time.
                _reportSettings.PatientEnteredCompliance.Add(new PatientEnteredComplianceData()
                {
                    StartDate = phoneInData.TherapyStartDate,
                    EndDate = phoneInData.InteractionTime,
                    ComplianceType = PatientEnteredComplianceType.PhoneIn
                });
            }

            ComplianceVICInteractionData complianceVicData = dataFacade.GetComplianceVICDataByPatient(patientID);
            if (complianceVicData != null)
            {
                // The VIC entry runs from the start date reported by the device to the interaction
                // time, both converted with the patient's offset.
                complianceVicData.InteractionTime = complianceVicData.InteractionTime.ToLocalTime(_reportSettings.Patient.PatientTimeZoneOffset);
                complianceVicData.StartDateFromDevice = complianceVicData.StartDateFromDevice.ToLocalTime(_reportSettings.Patient.PatientTimeZoneOffset);
                // MergeWithVIC PD6214
                _reportSettings.PatientEnteredCompliance.Add(new PatientEnteredComplianceData()
                {
                    StartDate = complianceVicData.StartDateFromDevice,
                    EndDate = complianceVicData.InteractionTime,
                    ComplianceType = PatientEnteredComplianceType.VIC
                });             
            }

            ComplianceVIC90InteractionData complianceVIC90Data = dataFacade.GetComplianceVIC90DataLatestByPatient(patientID);
            if (complianceVIC90Data != null)
            {
                // The VIC90 entry uses its own start and end dates. All three of its times are
                // converted to the patient's local time first.
                complianceVIC90Data.InteractionTime = complianceVIC90Data.InteractionTime.ToLocalTime(_reportSettings.Patient.PatientTimeZoneOffset);
                complianceVIC90Data.StartDate = complianceVIC90Data.StartDate.ToLocalTime(_reportSettings.Patient.PatientTimeZoneOffset);
                complianceVIC90Data.EndDate = complianceVIC90Data.EndDate.ToLocalTime(_reportSettings.Patient.PatientTimeZoneOffset);
                _reportSettings.PatientEnteredCompliance.Add(new PatientEnteredComplianceData()
                {
                    StartDate = complianceVIC90Data.StartDate,
                    EndDate = complianceVIC90Data.EndDate,
                    ComplianceType = PatientEnteredComplianceType.VIC90
                });
            }           
        }

        /// <summary>
        /// Finds the last device model in the selection using a UTC window whose bounds fall at the
        /// patient's start-of-day hour, and copies its name, model, serial number and firmware
        /// version into a new DeviceInfo.
        /// </summary>
        private void GetDeviceTypeAndModel(int patientID, DateTime selectionStartDate, DateTime selectionEndDate)
        {
            // Need to convert start date and end date to start of day according to V3.0 Therapy Summary Report SDS Rev A. 
            // Can't just add day and grab around midnight, and the end date should be the start of the next day per the
            // device and start of day hour.
            DateTime startDateTime = selectionStartDate.ToUTCTime(_reportSettings.Patient.PatientTimeZoneOffset).AddHours(_reportSettings.Patient.StartOfDayHour);
            // The end date gets one extra day so the last selected day is covered up to the next
            // start of day. With start-of-day hour 12, a selection from D to E gives a window from
            // noon on D to noon on E+1, patient local time, converted to UTC.
            DateTime endDateTime = selectionEndDate.AddDays(1).ToUTCTime(_reportSettings.Patient.PatientTimeZoneOffset).AddHours(_reportSettings.Patient.StartOfDayHour);

            // The device data access is resolved by name from the DI context, like the therapy
            // data access in the interaction constructor.
            ITherapyDeviceDataAccess therapyDeviceDataAccess = (ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess");

            // A new DeviceInfo replaces any earlier device data before the four fields are copied
            // from the lookup result.
            _reportSettings.DeviceData = new DeviceInfo();
            DeviceData deviceData = therapyDeviceDataAccess.GetLastDeviceModel(patientID, startDateTime, endDateTime);
            _reportSettings.DeviceData.DeviceName = deviceData.Description;
            _reportSettings.DeviceData.DeviceModel = deviceData.Model;
            _reportSettings.DeviceData.DeviceSerialNumber = deviceData.SerialNumber;
            _reportSettings.DeviceData.DeviceFirmwareVersion = deviceData.DeviceFirmwareVersion;
        }
        
        /// <summary>
        /// package: Therapy Sleep Report
        /// Maps the patient demographics Container from BL to Patient Container used
        /// in the therapy report logic
        /// </summary>
        /// <param name="patientDemographics">Container of patient demographics data from BL</param>
        /// <returns>Mapped Patient Container</returns>
        public static Patient MapPatientDemographicsToPatient(PatientDemographics patientDemographics)
        {
            // All nested objects are created before the null check, so a null input still yields a
            // Patient whose address, physicians and office are empty objects.
            Patient patient = new Patient();
            patient.PatientAddress = new AddressDC();
            patient.SleepDoctor = new Physician();
            patient.PrimaryCarePhysician = new Physician();
            // ReferringPhysician is never filled below and stays this empty object.
            patient.ReferringPhysician = new Physician();
            patient.Office = new Office();

            if (patientDemographics != null)
            {
                patient.LsValue = patientDemographics.LsValue;

                patient.PatientAddress.Street1 = patientDemographics.Address;
                patient.PatientAddress.Street2 = patientDemographics.Address2;
                // Street3 is set to null in each of the three addresses.
                patient.PatientAddress.Street3 = null;
                patient.PatientAddress.City = patientDemographics.City;
                patient.PatientAddress.State = patientDemographics.State;
                patient.PatientAddress.PostalCode = patientDemographics.PostalCode;
                patient.PatientAddress.Country = patientDemographics.Country;
                patient.AlternatePhone = patientDemographics.AlternatePhone;
                patient.BirthDate = patientDemographics.BirthDate;
                // Gender, marital status and contact preference are turned into strings with
                // Utility.ConvertEnumToString.
                patient.Gender = Utility.ConvertEnumToString<GenderType>(patientDemographics.Gender);
                patient.MaritalStatus = Utility.ConvertEnumToString<MaritalStatusType>(patientDemographics.MaritalStatus);
                patient.ContactPreference = Utility.ConvertEnumToString<PreferredContactMethods>(patientDemographics.PreferredContactMethod);
                patient.ClinicianFirstName = patientDemographics.ClinicianFirstName;
                patient.ClinicianLastName = patientDemographics.ClinicianLastName;
                patient.ClinicianTitle = patientDemographics.ClinicianTitle;
                patient.CurrentMaskDescription = patientDemographics.CurrentMaskDescription;
                patient.FacilityPatientID = patientDemographics.FacilityPatientID;
                patient.FirstName = patientDemographics.FirstName;
                patient.HomePhone = patientDemographics.HomePhone;
                patient.LastName = patientDemographics.LastName;
                patient.MiddleName = patientDemographics.MiddleName;
                patient.PatientPhoto = patientDemographics.PatientPhoto;
                // TimeZoneOffset becomes PatientTimeZoneOffset, which GetPatientReportedCompliance
                // and GetDeviceTypeAndModel use for time conversion.
                patient.PatientTimeZoneOffset = patientDemographics.TimeZoneOffset;

                patient.PrimaryCarePhysician.FirstName = patientDemographics.PcpFirstName;
                patient.PrimaryCarePhysician.LastName = patientDemographics.PcpLastName;
                // Physician phone, email and fax are stored by type through
                // ContactMethods.SetValue.
                patient.PrimaryCarePhysician.ContactMethods.SetValue(ContactMethodType.Phone, patientDemographics.PcpPhone);
                patient.PrimaryCarePhysician.Title = patientDemographics.PcpTitle;

                patient.SleepDoctor.Address.Street1 = patientDemographics.SleepDoctorAddress1;
                patient.SleepDoctor.Address.Street2 = patientDemographics.SleepDoctorAddress2;
                patient.SleepDoctor.Address.Street3 = null;
                patient.SleepDoctor.Address.City = patientDemographics.SleepDoctorCity;
                patient.SleepDoctor.Address.State = patientDemographics.SleepDoctorState;
                patient.SleepDoctor.Address.PostalCode = patientDemographics.SleepDoctorPostal;
                patient.SleepDoctor.Address.Country = patientDemographics.SleepDoctorCountry;
                patient.SleepDoctor.ContactMethods.SetValue(ContactMethodType.Email, patientDemographics.SleepDoctorEmail);
                patient.SleepDoctor.ContactMethods.SetValue(ContactMethodType.Fax, patientDemographics.SleepDoctorFax);
                patient.SleepDoctor.ContactMethods.SetValue(ContactMethodType.Phone, patientDemographics.SleepDoctorPhone);
                patient.SleepDoctor.FirstName = patientDemographics.SleepDoctorFirstName;
                patient.SleepDoctor.GroupPractice = patientDemographics.SleepDoctorGroupPractice;
                patient.SleepDoctor.LastName = patientDemographics.SleepDoctorLastName;
                patient.SleepDoctor.Title = patientDemographics.SleepDoctorTitle;
                // StartOfDayHour is the value that GetDeviceTypeAndModel adds to its window
                // bounds.
                patient.StartOfDayHour = patientDemographics.StartOfDayHour;

                // A new AddressDC is created for the office. Its country is taken from the
                // demographics' Country field, the same value used for the patient address.
                patient.Office.OfficeAddress = new AddressDC();
                patient.Office.OfficeAddress.Street1 = patientDemographics.FacilityAddress;
                patient.Office.OfficeAddress.Street2 = patientDemographics.FacilityAddress2;
                patient.Office.OfficeAddress.Street3 = null;
                patient.Office.OfficeAddress.City = patientDemographics.FacilityCity;
                patient.Office.OfficeAddress.State = patientDemographics.FacilityState;
                patient.Office.OfficeAddress.PostalCode = patientDemographics.FacilityPostalCode;
                patient.Office.OfficeAddress.Country = patientDemographics.Country;
                patient.Office.FacilityLogo = patientDemographics.FacilityLogo;
                patient.Office.FacilityName = patientDemographics.FacilityName;
            }

            return patient;
        }

        /// <summary>
        /// Fills the Memory Stream object with the Therapy Data in CSV format
        /// </summary>
        /// <param name="hasMultipleDeviceData">out indicates that memory stream has multiple device data associated with it</param>
        public MemoryStream GetDataForCSVReport(List<TherapyDataCSVExportColumnName> columnNames, 
                                                bool isDailyReport, 
                                                TherapyDataReportLogic reportLogic, 
                                                int patientId,
                                                out string exportFileName,
                                                out bool hasMultipleDeviceData)
        {
            // Both out values start in their empty state and change only on the paths below. The
            // method works on the reportLogic argument, not on this facade's ReportLogic.
            hasMultipleDeviceData = false;
            exportFileName = null;
            CSVExport csvExport = new CSVExport();

            // When reportLogic has no data, null is returned with hasMultipleDeviceData false.
            // When its data comes from several sources, null is returned with the flag true, so
            // callers can tell the two null cases apart.
            if (reportLogic.HasData)
            {
                // fillSaveReport.aspx tells BL to pre-parse the data, so no parsing in memory stream fill. 
                if (!csvExport.HasMultipleDataSources(reportLogic))
                {
                    // The export file name is built from the facility patient ID and the patient's
                    // first and last names.
                    exportFileName = csvExport.CreateExportFileName(reportLogic.PatientDemographics.FacilityPatientID, 
                                                                    reportLogic.PatientDemographics.FirstName, 
                                                                    reportLogic.PatientDemographics.LastName);

                    List<TherapyCSVExport> therapyData = new List<TherapyCSVExport>();
                    if (isDailyReport)
                    {                        
                        // A daily export reads the patient's PSTD for the report logic's selection
                        // range, and CSVExport turns it into rows.
                        PatientSummarizedTherapyData pstd = GetDailyData(patientId, reportLogic.SelectionStartDate, reportLogic.SelectionEndDate);
                        therapyData = csvExport.GetDailyData(reportLogic, pstd);
                    }
                    else
                    {
                        // An aggregate export produces a single row.
                        TherapyCSVExport therapyAggregateData = csvExport.GetAggregateData(reportLogic);
                        therapyData.Add(therapyAggregateData);
                    }

                    // The report logic's minimum compliance hours are passed on for the header
                    // line.
                    return FillMemoryStream(csvExport, therapyData, reportLogic.MinimumComplianceHours, columnNames);
                }
                else
                {
                    hasMultipleDeviceData = true;    
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the PSTD of the patient within the date range of the Therapy data report
        /// </summary>
        private PatientSummarizedTherapyData GetDailyData(int patientId, DateTime startDate, DateTime endDate)
        {
            // Reads the PSTD for the given range, passing false as GetPSTD's fourth argument.
            return SummarizedTherapyDataRetriever.GetPSTD(patientId, startDate, endDate, false);
        }

        /// <summary>
        /// Gets the MemoryStream object flled with the Therapy data.
        /// </summary>
        private MemoryStream FillMemoryStream(CSVExport exporter, List<TherapyCSVExport> therapyData, float minimumComplianceHours, List<TherapyDataCSVExportColumnName> columnNames)
        {
            // Math.Round uses banker's rounding by default: 4.5 becomes 4, 5.5 becomes 6, and 6.4
            // becomes 6.
            string exportData = exporter.GetHeadersString(columnNames, (int)Math.Round(minimumComplianceHours, 0));
            // The caller owns this stream. After the writes its Position is at the end, so it must
            // be reset to 0 before reading from the start.
            MemoryStream ms = new MemoryStream();

            byte[] bytes;
            if (!string.IsNullOrEmpty(exportData))
            {
                // Encoding.UTF8.GetBytes writes no byte-order mark, so the stream holds only the
                // header and row text.
                bytes = Encoding.UTF8.GetBytes(exportData);
                ms.Write(bytes, 0, bytes.Length); //Writing the headers to the stream
            }

            // One GetRowString call per row, in list order. Empty row strings are skipped, so an
            // empty therapyData list leaves just the header.
            foreach (TherapyCSVExport therapyRowData in therapyData)
            {
                exportData = exporter.GetRowString(columnNames, therapyRowData);
                if (!string.IsNullOrEmpty(exportData))
                {
                    bytes = Encoding.UTF8.GetBytes(exportData);
                    ms.Write(bytes, 0, bytes.Length); //Writing the data to the stream
                }
            }

            return ms;
        }
        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            // GC.SuppressFinalize is called after the managed cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the report logic is released, and only on the Dispose() path.
            if (disposing)
            {
                if (_reportLogic != null)
                {
                    _reportLogic.Dispose();
                    // Clearing the field makes a second Dispose do nothing. Reading ReportLogic
                    // afterwards would build a new logic object.
                    _reportLogic = null;
                }
            }
        }

        #endregion
    }
}
