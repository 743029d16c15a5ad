// Stand-in for the RuleAction of Windows Workflow Foundation's rules engine (System.Workflow.Activities.Rules),
// which .NET does not ship and no package registry serves: written from Encore's callers, members they use only.
namespace System.Workflow.Activities.Rules
{
    /// <summary>
    /// One action of a rule: a statement run on the target object, as its parser made it.
    /// </summary>
    public class RuleAction
    {
        /// <summary>
        /// Concrete in this stub; Workflow Foundation's RuleAction is abstract.
        /// </summary>
        public RuleAction(Action<object> statement)
        {
            Statement = statement;
        }

        /// <summary>The statement run on the target object.</summary>
        public Action<object> Statement { get; private set; }
    }
}
