// Stand-in for the RuleCondition of Windows Workflow Foundation's rules engine (System.Workflow.Activities.Rules),
// which .NET does not ship and no package registry serves: written from Encore's callers, members they use only.
namespace System.Workflow.Activities.Rules
{
    /// <summary>
    /// A rule's condition: a test of the target object, as its parser made it.
    /// </summary>
    public class RuleCondition
    {
        /// <summary>
        /// Concrete in this stub; Workflow Foundation's RuleCondition is abstract.
        /// </summary>
        public RuleCondition(Func<object, bool> test)
        {
            Test = test;
        }

        /// <summary>The test of the target object.</summary>
        public Func<object, bool> Test { get; private set; }
    }
}
