using System.Text.RegularExpressions;
using Encore.BL.Validation.Interface;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation
{
    /// <summary>
    /// Checks device serial numbers against the form of their kind. The maker's forms are not published; Encore
    /// takes 6 to 20 capital letters and digits by default, and for Q-Series devices a Q followed by 10 digits.
    /// </summary>
    public class SerialNumberValidator : ISerialNumberValidator
    {
        private readonly Regex _form;

        /// <summary>
        /// Creates the validator of a kind of serial number: "QSeries", or null for the default.
        /// </summary>
        public SerialNumberValidator(string serialNumberType)
        {
            _form = new Regex(serialNumberType == "QSeries" ? "^Q[0-9]{10}$" : "^[A-Z0-9]{6,20}$");
        }

        public ValidationResults Validate(string serialNumber)
        {
            ValidationResults results = new ValidationResults();
            if (serialNumber == null || !_form.IsMatch(serialNumber))
            {
                results.AddResult(new ValidationResult("errSerialNumberInvalid", serialNumber, "errSerialNumberInvalid", null, this));
            }
            return results;
        }
    }
}
