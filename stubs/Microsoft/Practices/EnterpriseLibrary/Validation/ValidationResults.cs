// Stand-in for the Enterprise Library Validation Application Block's ValidationResults,
// which no package registry serves for .NET: written from Encore's callers, members they use only.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>
    /// The broken rules found by a validation; valid when there are none.
    /// </summary>
    public class ValidationResults : IEnumerable<ValidationResult>
    {
        private readonly List<ValidationResult> _results = new List<ValidationResult>();

        /// <summary>True when no rule was broken.</summary>
        public bool IsValid
        {
            get { return _results.Count == 0; }
        }

        public void AddResult(ValidationResult validationResult)
        {
            _results.Add(validationResult);
        }

        public void AddAllResults(IEnumerable<ValidationResult> sourceValidationResults)
        {
            _results.AddRange(sourceValidationResults);
        }

        /// <summary>
        /// A method in this stub; Enterprise Library's ValidationResults has a Count property
        /// instead.
        /// </summary>
        public int Count()
        {
            return _results.Count;
        }

        public ValidationResult ElementAt(int index)
        {
            return _results[index];
        }

        public IEnumerator<ValidationResult> GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
