// Stand-in for the RuleSet of Windows Workflow Foundation's rules engine (System.Workflow.Activities.Rules),
// which .NET does not ship and no package registry serves: written from Encore's callers, members they use only.
using System.Collections.Generic;

namespace System.Workflow.Activities.Rules
{
    /// <summary>
    /// A set of rules run together against one target object, e.g. a device's presentation rules.
    /// </summary>
    public class RuleSet
    {
        /// <summary>
        /// Unlike Workflow Foundation's RuleSet, this stub has no Execute.
        /// </summary>
        public ICollection<Rule> Rules { get; } = new List<Rule>();
    }
}
