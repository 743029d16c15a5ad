// Stand-in for the Enterprise Library Validation Application Block's ValidationResult,
// which no package registry serves for .NET: written from Encore's callers, members they use only.
namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>
    /// One broken rule: its message, the object it concerns and the key that names the rule.
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// In this stub target, tag and validator are dropped; Enterprise Library keeps them as
        /// properties.
        /// </summary>
        public ValidationResult(string message, object target, string key, string tag, object validator)
        {
            Message = message;
            Key = key;
        }

        public string Message { get; private set; }

        /// <summary>The name of the rule or of the member that broke it.</summary>
        public string Key { get; private set; }
    }
}
