using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.BL.DataParsing;
using Encore.BL.DeviceDefinition.Parser;

using Microsoft.Practices.EnterpriseLibrary.Validation;

using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.Base;

using Zentevik.Obtedex.TherapyParsing.Main;
using Encore.MediaController.Common;

namespace Encore.BL.Facades
{
   /// <summary>
   /// A model container for the Therapy Data managed by Encore.
   /// </summary>
   /// <remarks>
   /// This class provides a number of services related to interfacing
   /// with a database and the XML file format implemented to provide 
   /// storage of therapy compliance data recieved from assorted devices.
   /// </remarks>
   public static class TherapyDataParsingFacade
   {
      /// <summary>
      /// Given a patient, finds and returns the company id.
      /// </summary>
      /// <returns>The company id if found, zero otherwise.</returns>
      /// <param name="patientId">Patient to find the company for.</param>

      public static int GetCompanyIDWithPatientId(int patientId)
      {
         // Every member of this class is a static pass-through to DataStore, TherapyDataParsing,
         // TherapyDataConversion, TherapyDataValidation or DataEncodeDecode, with no permission
         // check or added logic of its own. Results, side effects and exceptions are those of the
         // callee.
         return DataStore.GetCompanyIDWithPatientId(patientId);
      }

      /// <summary>
      /// Inserts the given Therapy Device Data which was retrieved from a Smart Card into the current storage structure (the database).
      /// </summary>
      /// <param name="data">Therapy Device Data which was retrieved from a Smart Card.</param>
      /// <param name="patientID">The id of the owner of the Smart Card.</param>
      /// <param name="interactionID">The database interaction id for the inserted compliance data.</param>
      /// <returns>An enum denoting whether the insertion succeeded.</returns>
      public static DeviceDataUploadStatus InsertSmartCardData(byte[] data, int patientID, out int interactionID)
      {
         // interactionID is an out parameter, so DataStore must assign it before returning,
         // whatever status it reports.
         return DataStore.InsertSmartCardData(data, patientID, out interactionID);
      }


         /// <param name="patientId"></param>
         /// <param name="serialNumber"></param>
         /// <param name="modelNumber"></param>
         /// <param name="storedLogInteractionID"></param>
         /// <param name="modemEncoreID">encore id of modem</param>
       public static DeviceDataUploadStatus InsertUDFDeviceLog(TransportTypes transportType, int patientId,
                                                               string serialNumber, string modelNumber,
                                                               string deviceFirmwareVersion, byte[] logData, 
                                                               ref int storedLogInteractionID, string modemEncoreID = null)
      {
         // This overload always asks for error data and device diagnostics to be stored. Call the
         // fuller overload to choose otherwise. modemEncoreID stays null unless a caller supplies
         // it.
         return InsertUDFDeviceLog(transportType, patientId, serialNumber, modelNumber, deviceFirmwareVersion,
                                  logData, true, ref storedLogInteractionID, modemEncoreID);
      }

      public static DeviceDataUploadStatus InsertUDFDeviceLog(TransportTypes transportType, int patientId,
                                                              string serialNumber, string modelNumber,
                                                              string deviceFirmwareVersion, byte[] logData, 
                                                              bool storeErrorDataAndDeviceDiagnostics,
                                                              ref int storedLogInteractionID, string modemEncoreID = null)
      {
         // storedLogInteractionID is passed by ref straight through. Its incoming value reaches
         // DataStore, and whatever DataStore writes back is what the caller sees.
         return DataStore.InsertUDFDeviceLog(transportType, patientId, serialNumber, modelNumber,
                                             deviceFirmwareVersion, logData, storeErrorDataAndDeviceDiagnostics, ref storedLogInteractionID, modemEncoreID);
      }

      /// <summary>
      /// Inserts the given Therapy Device Data which was retrieved from a Client X download into the current storage structure (the database).
      /// </summary>
      /// <param name="download">Therapy Device Data which was retrieved from a Client X download.</param>
      /// <param name="patientID">The id of the download owner.</param>
      /// <param name="interactionID">Database interaction id for the inserted compliance data.</param>
      /// <returns>An enum denoting whether the insertion succeeded.</returns>
      public static DeviceDataUploadStatus InsertXMLDownloadData(XmlDocument download, int patientID, out int interactionID)
      {
         // Same contract as the smart card insert: interactionID is always assigned by the callee,
         // and the returned status reports success or failure.
         return DataStore.InsertXMLTherapyDeviceData(download, patientID, out interactionID);
      }



      /// <summary>
      /// Uses the Therapy Data Parsing plugin to parse Therapy device data given in the Smart Card format.
      /// </summary>
      /// <param name="data">Smart Card format data to be parsed.</param>
      /// <returns>An IDeviceDataFormat object containing parsed data.</returns>
      public static IDeviceDataFormat ParseSmartCardData(byte[] data)
      {
         return TherapyDataParsing.ParseSmartCardData(data);
      }

      /// <summary>
      /// Uses the Therapy Data Parsing plugin to parse Therapy device data given in the UDF Device Log format.
      /// </summary>
      /// <param name="data">UDF Device Log format data to be parsed.</param>
      /// <returns>An IDeviceDataFormat object containing parsed data.</returns>
      public static IDeviceDataFormat ParseUDFDeviceLog(byte[] data)
      {
         return TherapyDataParsing.ParseUDFDeviceLog(data);
      }

      /// <summary>
      /// Uses the Therapy Data Parsing plugin to parse Therapy device data given in the XML Download format.
      /// </summary>
      /// <param name="download">XML Download format data to be parsed.</param>
      /// <returns>An IDeviceDataFormat object containing parsed data.</returns>
      public static IDeviceDataFormat ParseXMLDownloadData(XmlDocument download)
      {
         return TherapyDataParsing.ParseComplianceXML(download);
      }


      /// <summary>
      /// Converts an instance of binary communication format data to a DownloadInfo format
      /// using the Therapy Data Converting plugin.
      /// </summary>
      /// <remarks>
      /// Users should call the ValidateTherapyDeviceData method once this method is called
      /// to ensure that the results are not clearly wrong.
      /// </remarks>
      /// <param name="data">IDeviceDataFormat containing the decoded therapy data.</param>
      /// <returns>A DownloadInfo object based on the input data.</returns>
      public static DownloadInfo ConvertIDeviceDataFormatToTherapyDeviceData(IDeviceDataFormat data)
      {
         return TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(data);
      }

      // Thin Client Meta Entry Handling

      /// <summary>
      /// Given a PTD logsession integrate the waveform data into it.
      /// For appropriate scroring and reporting.
      /// </summary>
      /// <remarks>
      /// add to appropriate sessions waveform session event properties.
      /// </remarks>
      /// <param name="ptd"></param>
      public static void IntegrateWaveformDataIntoPTDSessions(PatientTherapyDeviceData ptd)
      {
         // Nothing is returned. Callers keep using the same ptd instance, which the conversion is
         // expected to fill in.
         TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);
      }

      /// <summary>
      /// Uses the Therapy Data Parsing plugin to validate the given IDeviceDataFormat object 
      /// for data consistency and semantic correctness.
      /// </summary>
      /// <param name="iddf">The IDeviceDataFormat object to be analyzed.</param>
      /// <returns>A collection of ValidationResult objects containing the results of the analysis</returns>
      /// <remarks>
      /// <br/>If a client knows their input data to be unvalidated, they should call
      /// this method before passing data to other methods.</remarks>
      public static ValidationResults ValidateIDeviceDataFormat(IDeviceDataFormat iddf)
      {
         return TherapyDataValidation.ValidateIDeviceDataFormat(iddf);
      }

      /// <summary>
      /// Uses the Therapy Data Parsing plugin to validate the given PatientTherapyDeviceData object against rules for data consistency and integrity. 
      /// </summary>
      /// <param name="tdd">The PatientTherapyDeviceData object to be analyzed.</param>
      /// <returns>A collection of ValidationResult objects containing the results of the analysis</returns>
      /// <remarks>
      /// <br/>If a client knows their input data to be unvalidated, they should call
      /// this method before passing data to other methods.</remarks>
      public static ValidationResults ValidateTherapyDeviceData(PatientTherapyDeviceData tdd)
      {
         return TherapyDataValidation.ValidateTherapyDeviceData(tdd);
      }

      /// <summary>
      /// Analyzes a ValidationResults object to determine if any of the logged errors are fatal,
      /// making all or most of the data invalid.
      /// </summary>
      /// <remarks>
      /// Clients should use this method to handle a parsing error result rather than checking the 
      /// ParsingStatus in the ValidationResults object.    This is because a fatal error may not be
      /// serious enough to change the status to a parsing error while not serious enough to decline
      /// to use the returned object.
      /// </remarks>
      /// <param name="validationResults">The results object to analyze.</param>
      /// <returns>True if the ValidationResults contains any fatal errors, false otherwise.</returns>
      public static bool HasFatalParsingErrors(ValidationResults validationResults)
      {
         return TherapyDataValidation.HasFatalParsingErrors(validationResults);
      }


      /// <summary>
      /// Retrieves total number of invalid smartcard download by the given company
      /// </summary>
      /// <returns>collection of invalid smartcard downloads belongs to the company</returns>
      public static IList<SmartCardDownloadStatistics> GetInvalidSmartCardsByCompany(int? companyID, DateTime? startDate, DateTime? endDate)
      {
         // Null companyID, startDate and endDate values are forwarded as null. No default range or
         // company is filled in here.
         return DataStore.GetInvalidSmartCardsByCompany(companyID, startDate, endDate);
      }

      /// <summary>
      /// Retrieves number of invalid smartcard downloads by id
      /// </summary>
      /// <returns>invalid smartcard downloads having specific id</returns>
      public static SmartCardDownloadStatistics GetInvalidSmartCardsByID(int InvalidSmartCardID)
      {
         return DataStore.GetInvalidSmartCardsByID(InvalidSmartCardID);
      }

      /// <summary>
      /// Retrieves number of invalid UDF logs for a specific company
      /// </summary>
      /// <returns>collection of invalid UDF downloads beloging to a specific company</returns>
      public static IList<InvalidUDFDownload> GetInvalidUDFDownloadsByCompany(int? companyID, DateTime? startDate, DateTime? endDate)
      {
         // As with the smart card query, null filters are forwarded untouched, and no date order
         // is checked here.
         return DataStore.GetInvalidUDFDownloadsByCompany(companyID, startDate, endDate);
      }

      /// <summary>
      /// Retrieves number of invalid UDF logs by id
      /// </summary>
      /// <returns>Invalid UDF download having invalid Id</returns>
      public static InvalidUDFDownload GetInvalidUDFDownloadByID(int InvalidUDFDownloadID)
      {
         return DataStore.GetInvalidUDFDownloadByID(InvalidUDFDownloadID);
      }

      /// <summary>
      /// Validates a SetConfig Response packet.
      /// 
      /// If the packet appears corrupt or incorrect, the Payload
      /// and logStreamStrings will be unchanged.
      /// </summary>
      /// <param name="versionArray">Version of the packet*</param>
      /// <param name="responsePayload">Payload of the set config response - may be changed depending on validity</param>
      /// <param name="logStreamStrings">Logging - add messages to this array</param>
      /// <param name="patientId">Id of the patient, used to send alarms if any</param>
      /// <param name="deviceSN">Serial Number of the device, used to send alarms if any</param>
      /// <returns>True if packet is deemed valid, False if not</returns>
      public static bool CheckUDFSetConfigResponsePacket
            (TransportTypes transportType,
            List<byte> versionArray,
            List<byte> responsePayload,
            ArrayList logStreamStrings,
            int patientId,
            string deviceSN)
      {
         // responsePayload and logStreamStrings are the caller's own mutable lists, handed over
         // directly. Any changes made during the check are visible to the caller after return.
         return DataEncodeDecode.CheckUDFSetConfigResponsePacket(transportType, versionArray, responsePayload,
            logStreamStrings, patientId, deviceSN);
      }

      /// <summary>
      /// Encodes a device setting into a byte array for a UDF SetConfig Request packet
      /// </summary>
      /// <param name="rx">Input: Device Prescription</param>
      /// <param name="settingType">Input: What setting are we encoding? This is NOT verified.</param>
      /// <param name="transportType">Input: What Transport protocol? eg HTTP, or BSP over Phone or Direct</param>
      /// <returns>Byte array, formatted to be fit into a SetConfig Request Packet as the appropriate setting</returns>
      public static List<byte> EncodeRxSettingIntoUDFSetConfigPacket(DeviceRxData rx,
         MediaControllerSettingType settingType, TransportTypes transportType)
      {
         // The returned list is meant to be placed into a SetConfig request as the setting's
         // bytes. The transport type is passed so the encoding can differ per transport.
         return DataEncodeDecode.EncodeRxSettingIntoUDFSetConfigPacket(rx, settingType, transportType);
      }


      /// <summary>
      /// The session ID is unsigned, so callers cannot rely on a negative value to mean that no
      /// session was found.
      /// </summary>
      public static uint GetLatestPatientAppSessionIdBySerial(Guid patientGuid, string deviceSerialNumber)
      {
         return DataStore.GetLatestPatientAppSessionIdBySerial(patientGuid, deviceSerialNumber);
      }

      }
}
