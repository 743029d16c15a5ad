using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Checks parsed downloads and therapy data before they are stored.
    /// </summary>
    public static class TherapyDataValidation
    {
        /// <summary>The key of a parser error after which nothing of the download could be read.</summary>
        public const string FatalParseError = "FatalParseError";

        /// <summary>Each parser error (fatal or not), and a download without sessions.</summary>
        public static ValidationResults ValidateIDeviceDataFormat(IDeviceDataFormat iddf)
        {
            ValidationResults results = new ValidationResults();
            foreach (string error in iddf.Errors)
            {
                string key = error.StartsWith("FATAL") ? FatalParseError : "ParseError";
                results.AddResult(new ValidationResult(error, iddf, key, null, null));
            }
            if (iddf.Sessions.Count == 0 && !HasFatalParsingErrors(results))
            {
                results.AddResult(new ValidationResult("The download holds no sessions.", iddf, "NoSessions", null, null));
            }
            return results;
        }

        /// <summary>
        /// The sessions that cannot be: usage longer than the blower ran or than a day, pressures outside
        /// 0 to 30 cmH2O, a negative leak or event count.
        /// </summary>
        public static ValidationResults ValidateTherapyDeviceData(PatientTherapyDeviceData tdd)
        {
            ValidationResults results = new ValidationResults();
            foreach (TherapySession session in tdd.Sessions.Where(s => s.UsageMinutes < 0 || s.UsageMinutes > s.BlowerMinutes || s.BlowerMinutes > 24 * 60
                || s.AveragePressure < 0 || s.Pressure90 > 30 || s.AveragePressure > 30 || s.AverageLeak < 0 || s.ApneaCount < 0 || s.HypopneaCount < 0))
            {
                results.AddResult(new ValidationResult("Session values out of range.", session, "SessionOutOfRange", null, null));
            }
            return results;
        }

        /// <summary>True when a parser error kept the whole download from being read.</summary>
        public static bool HasFatalParsingErrors(ValidationResults validationResults)
        {
            return validationResults.Any(r => r.Key == FatalParseError);
        }
    }
}
