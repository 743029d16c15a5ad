using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation.Interface
{
    /// <summary>
    /// Checks a performance-check interaction before it is stored.
    /// </summary>
    public interface IDevicePerformanceCheckValidator
    {
        ValidationResults Validate(DevicePerformanceCheckInteractionData perfCheckInteractionData);
    }
}
