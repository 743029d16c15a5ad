// Stand-in for the Rule of Windows Workflow Foundation's rules engine (System.Workflow.Activities.Rules),
// which .NET does not ship and no package registry serves: written from Encore's callers, members they use only.
using System.Collections.Generic;

namespace System.Workflow.Activities.Rules
{
    /// <summary>
    /// One rule: a condition, the actions taken when it holds and the actions taken when it does not.
    /// </summary>
    public class Rule
    {
        public Rule(string name, RuleCondition condition, IList<RuleAction> thenActions, IList<RuleAction> elseActions)
        {
            Name = name;
            Condition = condition;
            ThenActions = thenActions;
            ElseActions = elseActions;
        }

        public string Name { get; private set; }

        /// <summary>The condition tested against the target.</summary>
        public RuleCondition Condition { get; private set; }

        /// <summary>The actions taken when the condition holds.</summary>
        public IList<RuleAction> ThenActions { get; private set; }

        /// <summary>The actions taken when the condition does not hold.</summary>
        public IList<RuleAction> ElseActions { get; private set; }

        public string Description { get; set; }

        /// <summary>Rules of higher priority run first.</summary>
        public int Priority { get; set; }
    }
}
