/*
 * Wraps the parsing, population and validation of device performance check codes, mostly by
 * forwarding to DataStore's static methods, and for validation to a validator taken from the DI
 * container. The interaction lookup reads stored codes by interaction id and parses each one under
 * one shared version.
 */
using Encore.DataContainers;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyParsing.Main;
using System.Collections.Generic;

using encode = Zentevik.Obtedex.TherapyParsing.Main.DataEncodeDecode;
                  
using static Encore.BL.DataParsing.DataStore;
using Utility = Encore.Utilities.Utility;
using TDC = Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

namespace Encore.BL.Facades
{
    public class PerformanceCheckFacade
    {
        /// <summary>
        /// Forwards the list unchanged to DataStore.ParseAndPopulatePerformanceCheckCodes, reached
        /// through the static import, and returns its results.
        /// </summary>
        public static DevicePerformanceCheckParseResults ParseAndValidatePerformanceCheckCodes(List<string> obfuscatedCodes)
        {
            return ParseAndPopulatePerformanceCheckCodes(obfuscatedCodes);
        }

        public static PerformanceCheckBase ParsePerformanceCheckRaw(PerformanceCheckCodeRaw rawCode, PerformanceCheckVersion version = default(PerformanceCheckVersion))
        {
            return DataParsing.DataStore.ParsePerformanceCheckRaw(rawCode, version);
        }

        /// <summary>
        /// When no interaction is found, devicePerformanceCheckData is null and an empty dictionary
        /// is returned.
        /// </summary>
        public static Dictionary<int, PerformanceCheckBase> GetParsedPerformanceCheckCodesByInteractionId(int interactionId, out DevicePerformanceCheckInteractionData devicePerformanceCheckData)
        {
            Dictionary<int, PerformanceCheckBase> codeResults = new Dictionary<int, PerformanceCheckBase>();
            devicePerformanceCheckData = GetDevicePerformanceCheckByInteractionID(interactionId);


            if (devicePerformanceCheckData != null)
            {

                // The version is worked out once from the whole code list and applied to every
                // code, so all codes of one interaction parse under the same version.
                var version = Zentevik.Obtedex.TherapyParsing.Main.DataEncodeDecode.GetPerformanceCheckVersion(devicePerformanceCheckData.PerformanceCodes);
                PerformanceCheckBase result;
                foreach (PerformanceCheckCodeRaw code in devicePerformanceCheckData.PerformanceCodes)
                {
                    result = ParsePerformanceCheckRaw(code, version);
                    // Keys come from each raw code's CodeNumber, not from the parsed result. Two
                    // codes with the same number make Add throw ArgumentException.
                    codeResults.Add((int)((PerformanceCheckBase)code).CodeNumber, result);
                }


            }
            return codeResults;
        }

        public static DevicePerformanceCheckInteractionData PopulatePerformanceCheckInteractionFromRaw(List<PerformanceCheckCodeRaw> rawCodes, int patientId, int companyId, DalTransportTypes? downloadSource)
        {
            return DataParsing.DataStore.PopulatePerformanceCheckInteractionFromRaw(rawCodes, patientId, companyId, downloadSource);
        }
        /// <summary>
        /// The validator is looked up by name on each call. The cast throws InvalidCastException if
        /// that registration does not implement IDevicePerformanceCheckValidator.
        /// </summary>
        public static ValidationResults ValidateInteractionData(DevicePerformanceCheckInteractionData perfCheckInteractionData)
        {
            IDevicePerformanceCheckValidator perfCheckValidator = (IDevicePerformanceCheckValidator)DIContext.GetObject("DevicePerformanceCheckValidator");
            return perfCheckValidator.Validate(perfCheckInteractionData);
        }
    }
}
