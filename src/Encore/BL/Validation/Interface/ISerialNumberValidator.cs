using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation.Interface
{
    /// <summary>
    /// Checks device serial numbers of one kind.
    /// </summary>
    public interface ISerialNumberValidator
    {
        /// <summary>The broken rules of the serial number; valid when it has the kind's form.</summary>
        ValidationResults Validate(string serialNumber);
    }
}
