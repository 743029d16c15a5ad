using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.DataParsing;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Encore.DataContainers;

namespace Encore.BL.Facades
{
    /// <summary>
    /// The TherapyDataRetrieval Facade exposes Business Layer methods that relate to the 
    /// retrieval of TherapyData.  This includes retrieval from the Database layer of PHI and TherapyData that is
    /// already stored in the Encore System. 
    /// </summary>
    public static class TherapyDataRetrievalFacade
    {
        /// <summary>
        /// The class holds no static state, so this has nothing to initialize.
        /// </summary>
        static TherapyDataRetrievalFacade() { }

        #region SMART CARD
        /// <summary>
        /// Nullable company and date filters are passed to DataStore unchanged.
        /// </summary>
        public static IList<SmartCardDownloadStatistics> GetInvalidSmartCardsByCompany(int? companyID,
            DateTime? startDate, DateTime? endDate)
        {
            return DataStore.GetInvalidSmartCardsByCompany(companyID, startDate, endDate);
        }
        public static SmartCardDownloadStatistics GetInvalidSmartCardsByID(int invalidSmartCardID)
        {
            return DataStore.GetInvalidSmartCardsByID(invalidSmartCardID);
        }
        #endregion

        #region ASV
        /// <summary>
        /// Gets the invalid UDF Downloads of a company within a date range
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static IList<InvalidUDFDownload> GetInvalidUDFDownloadsByCompany(int? companyID,
            DateTime? startDate, DateTime? endDate)
        {
            return DataStore.GetInvalidUDFDownloadsByCompany(companyID, startDate, endDate);
        }

        public static InvalidUDFDownload GetInvalidUDFDownloadByID(int invalidUDFDownloadID)
        {
            return DataStore.GetInvalidUDFDownloadByID(invalidUDFDownloadID);
        }

        public static IList<UDFParserErrorType> GetInvalidUDFDownloadErrorsByID(int invalidUDFDownloadID)
        {
            return DataStore.GetInvalidUDFDownloadErrorsByID(invalidUDFDownloadID);
        }
        #endregion


        public static List<InteractionsSearchResult> GetTherapyDataInteractionsByPatient(Int32 patientID,DateTime? startDate, DateTime? endDate)
        {
            // The cast requires DataStore to return a List<InteractionsSearchResult>; any other
            // IList implementation makes it throw InvalidCastException.
            return (List<InteractionsSearchResult>)DataStore.GetTherapyDataInteractionsByPatient(patientID, startDate, endDate);
        }

        public static bool GetPTDForInteractionID(int interactionID, out PatientTherapyDeviceData ptd)
        {
            return DataStore.GetPTDForInteractionID(interactionID, out ptd);
        }

        public static bool GetPSTDForInteractionID(int interactionID, out PatientSummarizedTherapyData pstd)
        {

            // Costs one extra lookup to find the patient for the interaction. Callers that already
            // hold the patient ID should use the overload below.
            int PatientID = PatientFacade.Factory().GetPatientIDByInteractionID(interactionID);

            return DataStore.GetPSTDForInteractionID(PatientID, interactionID, out pstd);
        }

        public static bool GetPSTDForInteractionID(int patientID, int interactionID, out PatientSummarizedTherapyData pstd)
        {
            return DataStore.GetPSTDForInteractionID(patientID, interactionID, out pstd);
        }

        /// <summary>
        /// This function takes an interactionID and retrieves that interaction's raw therapy data.
        /// </summary>
        /// <param name="interactionID"></param>
        /// <param name="rawTherapyData"></param>
        /// <returns></returns>
        public static bool GetRawTherapyDataForInteractionID(int interactionID,
            out PatientTherapyDeviceDataRaw rawTherapyData)
        {
            return DataStore.GetRawTherapyDataForInteractionID(
                interactionID, out rawTherapyData);
        }

        /// <summary>
        /// Mutates the passed ptd in place and returns nothing, so the caller keeps using its own
        /// instance.
        /// </summary>
        public static void FindWaveformsForInteractionAndAttachToPTD(int interactionID, PatientTherapyDeviceData ptd)
        {
            DataStore.FindWaveformsForInteractionAndAttachToPTD(interactionID, ptd);
        }
    }
}
