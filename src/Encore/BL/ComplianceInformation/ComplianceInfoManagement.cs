/*
 * Takes in compliance that arrives without a full device download and drives the workstation's
 * card readers. Phone-in figures and PVIC daily minutes are each checked against their own check
 * value and stored only when every rule holds. PVIC minutes are turned into a synthesized
 * interaction, and its new id is then written with the usage row. Reassignment moves an
 * interaction between patients and recalculates both of them. The reader methods wrap
 * MediaReaders, and the two download methods pass what they read from a medium on to DataStore.
 * Data access and the user name are looked up again on every use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Encore.BL.DataParsing;
using Encore.BL.TherapyData.PTD;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.PatientRecalculation;
using Encore.DI;
using Encore.MediaController.Common;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.ComplianceInformation
{
    /// <summary>
    /// Compliance that reaches Encore without a full download (phone-in figures and PVIC usage), and the card
    /// readers of the workstation: a medium's therapy file is "therapy.dat", its device properties
    /// "properties.txt" (Name=Value lines of MCDevicePropertyNames), its patient "patient.guid" and its
    /// preparation for a device class "media.class".
    /// </summary>
    public class ComplianceInfoManagement
    {
        private const string TherapyFile = "therapy.dat";
        private const string PropertiesFile = "properties.txt";

        /// <summary>
        /// Resolved from the DI container on every access rather than cached, so each call uses
        /// whatever object the container returns at that moment.
        /// </summary>
        private static ITherapyDataAccess TherapyData
        {
            get { return (ITherapyDataAccess)DIContext.GetObject("TherapyDataAccess"); }
        }

        private static string UserName
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentIdentity.Name; }
        }

        #region Reassignment

        /// <summary>
        /// Moves a download of one patient to another and rebuilds both patients' therapy days and best 30 days of compliance.
        /// </summary>
        public void ReassignPatientDownloadCompliance(int toPatientId, int fromPatientId, int interactionId, DateTime unlocalizedInteractionDate)
        {
            // The interaction moves before either recalculation runs, so both recalculations see
            // it under its new owner: the old patient's days and best 30 lose it and the new
            // patient's gain it.
            TherapyData.ReassignInteraction(interactionId, fromPatientId, toPatientId);
            RecalculationErrorStatus status;
            PatientRecalculation.RecalculateTherapyDataByPatient(fromPatientId, RecalculationTypes.SummariesAndCompliance, out status);
            PatientRecalculation.RecalculateTherapyDataByPatient(toPatientId, RecalculationTypes.SummariesAndCompliance, out status);
        }

        #endregion

        #region Phone-in and PVIC

        /// <summary>Stores the figures when their checksum and day counts hold; the broken rules come back.</summary>
        public ValidationResults InsertAndValidatePhoneInData(PhoneInComplianceInteractionData picid)
        {
            ValidationResults results = new ValidationResults();
            // Example: 30 days in period, 25 used and 20 over four hours give 210 + 75 + 20 = 305,
            // and 305 % 100 = 5, so the checksum must be 5.
            if ((picid.DaysInPeriod * 7 + picid.DaysUsed * 3 + picid.DaysOver4Hours) % 100 != picid.Checksum)
            {
                results.AddResult(new ValidationResult("PhoneInComplianceVR_ChecksumInvalid", picid, "PhoneInComplianceVR_ChecksumInvalid", null, null));
            }
            // The counts must nest: used days cannot exceed the period and days over four hours
            // cannot exceed used days, so 30/25/26 fails.
            if (picid.DaysUsed > picid.DaysInPeriod || picid.DaysOver4Hours > picid.DaysUsed)
            {
                results.AddResult(new ValidationResult("PhoneInComplianceVR_DaysInvalid", picid, "PhoneInComplianceVR_DaysInvalid", null, null));
            }
            // Both checks run before this test, so the caller gets every broken rule at once, and
            // nothing is stored unless all of them pass.
            if (results.IsValid)
            {
                InsertPhoneInData(picid);
            }
            return results;
        }

        public void InsertPhoneInData(PhoneInComplianceInteractionData picid)
        {
            TherapyData.InsertPhoneInData(picid, UserName);
        }

        /// <summary>Stores the usage when its check code holds and it has days; the broken rules come back.</summary>
        public ValidationResults InsertAndValidateComplianceVICData(ComplianceVICInteractionData complianceVICidata)
        {
            ValidationResults results = new ValidationResults();
            // An empty array still reaches the check-code test below; its sum is 0, so a check
            // code of 0 passes that test but this rule still blocks storing.
            if (complianceVICidata.DailyUsageMinutes.Length == 0)
            {
                results.AddResult(new ValidationResult("ComplianceVICVR_NoData", complianceVICidata, "ComplianceVICVR_NoData", null, null));
            }
            // The check code is the total of all daily minutes modulo 1000: minutes 420, 380 and
            // 400 sum to 1200, so the check code must be 200.
            if (complianceVICidata.DailyUsageMinutes.Sum() % 1000 != complianceVICidata.Checkcode)
            {
                results.AddResult(new ValidationResult("ComplianceVICVR_CheckcodeInvalid", complianceVICidata, "ComplianceVICVR_CheckcodeInvalid", null, null));
            }
            if (results.IsValid)
            {
                InsertComplianceVICData(complianceVICidata);
            }
            return results;
        }

        /// <summary>Stores the usage as a synthesized download: one session per day with usage, at the start of the patient's therapy day.</summary>
        public void InsertComplianceVICData(ComplianceVICInteractionData complianceVICidata)
        {
            // The patient's start-of-day hour and the office time zone of the patient set where
            // each synthesized session begins.
            int startOfDayHour = DataStore.GetStartOfDayHour(complianceVICidata.PatientID);
            double timeZone = Facades.OfficeFacade.Factory().GetTzOffsetByPatient(complianceVICidata.PatientID).TimeZoneOffset;
            // Each session starts on the device start date plus its day index, at the start-of-day
            // hour minus the offset; hour 12 with offset -5 gives 17:00. Days are indexed before
            // zero-minute days are filtered out, so every kept session keeps the date of its own
            // position.
            PatientTherapyDeviceData synthesized = new PatientTherapyDeviceData
            {
                Sessions = complianceVICidata.DailyUsageMinutes
                    .Select((minutes, day) => new TherapySession
                    {
                        Start = complianceVICidata.StartDateFromDevice.Date.AddDays(day).AddHours(startOfDayHour - timeZone), UsageMinutes = minutes, BlowerMinutes = minutes
                    })
                    .Where(s => s.UsageMinutes > 0).ToList()
            };
            // The id of the new interaction is stored on the data object before the PVIC row is
            // written, so that row carries it.
            complianceVICidata.InteractionID = TherapyData.InsertInteraction(complianceVICidata.PatientID, "PVIC", TransportTypes.PhoneIn, synthesized,
                null, null, UserName, true);
            TherapyData.InsertComplianceVICData(complianceVICidata);
        }

        #endregion

        #region Card readers

        public MediaControllerStatus WhatMediaReadersArePresent(out List<MediaDescriptor> currentAvailableMedia)
        {
            currentAvailableMedia = MediaReaders.List();
            // NoMedia means no reader was listed at all; the list is still handed back, empty,
            // through the out parameter.
            return currentAvailableMedia.Count > 0 ? MediaControllerStatus.Success : MediaControllerStatus.NoMedia;
        }

        public MediaControllerStatus IsMediaEmpty(MediaDescriptor mediaDescriptor, out bool isEmpty)
        {
            return MediaReaders.IsEmpty(mediaDescriptor, out isEmpty);
        }

        /// <summary>Prepares the medium for a device class: empties it and marks the class.</summary>
        public MediaControllerStatus InitializeMedia(MediaDescriptor mediaDescriptor, DeviceMediaClass deviceMediaClass)
        {
            // Delete without a file name empties the whole medium; the class marker is written
            // only after a successful delete, and otherwise the delete's status is returned
            // unchanged.
            MediaControllerStatus status = MediaReaders.Delete(mediaDescriptor);
            return status == MediaControllerStatus.Success ? MediaReaders.Write(mediaDescriptor, "media.class", Encoding.UTF8.GetBytes(deviceMediaClass.ToString())) : status;
        }

        public MediaControllerStatus UninitializeMedia(MediaDescriptor mediaDescriptor, DeviceMediaClass deviceMediaClass)
        {
            // Only the class marker file is removed; the rest of the medium stays as it is.
            return MediaReaders.Delete(mediaDescriptor, "media.class");
        }

        public MediaControllerStatus Erase(MediaDescriptor mediaDescriptor)
        {
            return MediaReaders.Delete(mediaDescriptor);
        }

        public MediaControllerStatus WritePatientGuid(MediaDescriptor mediaDescriptor, int patientId)
        {
            // The GUID written is the patient's stored one, as UTF-8 text.
            var patient = ((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).GetPatientDemographics(patientId);
            return MediaReaders.Write(mediaDescriptor, "patient.guid", Encoding.UTF8.GetBytes(patient.PatientGUID.ToString()));
        }

        /// <summary>Stores the device properties on the medium, when there are any; failed is set when a line does not read.</summary>
        public MediaControllerStatus DownloadOptionalProperties(MediaDescriptor mediaDescriptor, int patientId, ref bool failed)
        {
            byte[] content = MediaReaders.Read(mediaDescriptor, PropertiesFile);
            if (content == null)
            {
                // A missing properties file is not an error while the reader is still listed: the
                // medium simply has no properties. If the reader has gone, NoMedia is returned.
                return MediaReaders.List().Any(m => m.ReaderName == mediaDescriptor.ReaderName) ? MediaControllerStatus.Success : MediaControllerStatus.NoMedia;
            }
            var properties = new Dictionary<MCDevicePropertyNames, string>();
            // Lines are split on '\n' and trimmed, so "\r\n" endings and blank lines do no harm. A
            // value containing '=' splits into more than two parts and counts as an unreadable
            // line.
            foreach (string[] pair in Encoding.UTF8.GetString(content).Split('\n').Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split('=')))
            {
                MCDevicePropertyNames name;
                if (pair.Length == 2 && Enum.TryParse(pair[0], out name))
                {
                    // A name given twice keeps its last value.
                    properties[name] = pair[1];
                }
                else
                {
                    // The flag is only ever set to true, never cleared, so the caller's starting
                    // value carries through. The readable lines are still stored.
                    failed = true;
                }
            }
            // The serial number comes from parsing the therapy file on the same medium, with an
            // empty string when the parse yields none.
            string serial = TherapyDataParsing.ParseSmartCardData(MediaReaders.Read(mediaDescriptor, TherapyFile)).SerialNumber ?? string.Empty;
            DataStore.InsertDeviceProperties(properties, patientId, serial, null, null);
            // Success is returned even when some lines failed; the caller learns of those only
            // through failed.
            return MediaControllerStatus.Success;
        }

        /// <summary>Stores the therapy file on the medium for the patient through the Smart Card intake.</summary>
        public MediaControllerStatus DownloadTherapyData(MediaDescriptor mediaDescriptor, int patientId, out DeviceDataUploadStatus scus, out int interactionId)
        {
            byte[] content = MediaReaders.Read(mediaDescriptor, TherapyFile);
            if (content == null)
            {
                // With no therapy file there is nothing to store, so the out values are set to
                // InvalidData and id 0.
                scus = DeviceDataUploadStatus.InvalidData;
                interactionId = 0;
                return MediaControllerStatus.NoMedia;
            }
            scus = DataStore.InsertSmartCardData(content, patientId, out interactionId);
            // Only InvalidData maps to Failed; a store that succeeds with warnings still counts as
            // Success here.
            return scus == DeviceDataUploadStatus.InvalidData ? MediaControllerStatus.Failed : MediaControllerStatus.Success;
        }

        #endregion
    }
}
