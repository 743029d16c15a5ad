/*
 * Stores therapy device data, device properties and performance check codes by forwarding to the
 * static DataStore class. The therapy data overloads share one path: the shorter overload supplies
 * a local flag and discards it, while the longer one starts the flag at false and passes it to
 * DataStore by reference so the store can set it. Performance check codes are the only input built
 * into a new container here before it is stored.
 */
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Encore.DataContainers;
using Encore.BL.DataParsing;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
using Encore.MediaController.Common;

namespace Encore.BL.Facades
{
   public static class TherapyDataInsertionFacade
   {
      public static bool InsertTherapyDeviceData(int companyID, DownloadInfo dl,
                            bool newDataInsert, bool storeErrorDataAndDeviceDiagnostics,
            byte[] rawTherapyData, StoredTherapyDataTypes dataType)
      {
         // The device reset flag is thrown away, so callers that need to know whether the store
         // requested a device reset must use the overload with the out parameter.
         bool setDeviceReset = false;
         return InsertTherapyDeviceData(companyID, dl, newDataInsert, storeErrorDataAndDeviceDiagnostics, rawTherapyData, dataType, out setDeviceReset);
      }

      public static bool InsertTherapyDeviceData(int companyID, DownloadInfo dl,
                            bool newDataInsert, bool storeErrorDataAndDeviceDiagnostics,
            byte[] rawTherapyData, StoredTherapyDataTypes dataType, out bool setDeviceReset)
      {
         // An out parameter must be definitely assigned before it can be passed by ref. Starting
         // it at false means the caller sees false unless DataStore sets it.
         setDeviceReset = false;
         return DataStore.InsertTherapyDeviceData(companyID, dl, newDataInsert, storeErrorDataAndDeviceDiagnostics, rawTherapyData, dataType, ref setDeviceReset);
      }

      /// <summary>
      /// Inserts EDI therapy device data.
      /// </summary>
      /// <param name="companyID"></param>
      /// <param name="dl"></param>
      /// <param name="insertTimeOut"></param>
      /// <returns></returns>
      public static bool InsertEDITherapyDeviceData(int companyID, DownloadInfo dl, out bool insertTimeOut)
      {
         return DataStore.InsertEDITherapyDeviceData(companyID, dl, out insertTimeOut);
      }

      public static bool InsertDeviceProperties(IDictionary<DevicePropertyNames, string> deviceState, int patientId, string deviceSN, string modelNumber, string deviceFirwareVersion)
      {
         return DataStore.InsertDeviceProperties(deviceState, patientId, deviceSN, modelNumber, deviceFirwareVersion);
      }

      /// <summary>
      /// Same as the overload above, but keyed by MCDevicePropertyNames. The key type of the
      /// dictionary selects the DataStore overload.
      /// </summary>
      public static bool InsertDeviceProperties(IDictionary<MCDevicePropertyNames, string> deviceState, int patientId, string deviceSN, string modelNumber, string deviceFirwareVersion)
      {
         return DataStore.InsertDeviceProperties(deviceState, patientId, deviceSN, modelNumber, deviceFirwareVersion);
      }

      /// <summary>
      /// for Performance Check.
      /// </summary>
      /// <returns>true if the insertion was successful, false otherwise.</returns>
      public static bool InsertPerformanceCheckCode(List<PerformanceCheckCodeRaw> codes,int patientID, int companyId, int createdBy, string username)
      {
         DevicePerformanceCheckInteractionData data = new DevicePerformanceCheckInteractionData();
         // The chained assignment reads the clock once, so the interaction time and the last
         // update time hold the same UTC value.
         data.LastUpdateTime = data.InteractionTime = DateTime.UtcNow;
         data.PerformanceCodes.AddRange(codes);
         data.PatientID = patientID;
         data.InteractionCompanyID = companyId;
         data.CreatedByPersonID = createdBy;
         return DataStore.InsertPerformanceCheckData(data, username);
      }
   }
}
