using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Workflow.Activities.Rules;

namespace Encore.BL.DeviceDefinition.Parser
{
    /// <summary>
    /// Parses rule text against the type the rules run on. A condition is one call of a method of that type that
    /// answers true or false, e.g. <c>IsModeAttribute("C-Flex")</c>; a statement list is calls separated by
    /// semicolons, e.g. <c>SetVisible("Flex Level", true)</c>. Arguments are quoted strings, true, false or numbers.
    /// </summary>
    public class RuleParser
    {
        #region Fields

        /// <summary>
        /// The whole text must be one call; the greedy group runs to the last closing parenthesis.
        /// </summary>
        private static readonly Regex _call = new Regex(@"^\s*(\w+)\s*\((.*)\)\s*$");
        /// <summary>
        /// A quoted string is taken whole, so commas inside it do not split arguments.
        /// </summary>
        private static readonly Regex _argument = new Regex(@"""[^""]*""|[^,\s][^,]*");
        private readonly Type _type;

        #endregion

        public RuleParser(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Parses a condition; throws ArgumentException when it is no call of a true-or-false method of the type.
        /// </summary>
        public RuleCondition ParseCondition(string condition)
        {
            Func<object, object> call = ParseCall(condition, true);
            return new RuleCondition(target => (bool)call(target));
        }

        /// <summary>
        /// Parses the statements separated by semicolons; throws ArgumentException for one that calls no method of the type.
        /// </summary>
        public List<RuleAction> ParseStatementList(string statements)
        {
            List<RuleAction> actions = new List<RuleAction>();
            // A semicolon inside a quoted argument still splits the statement.
            foreach (string statement in statements.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(statement))
                {
                    Func<object, object> call = ParseCall(statement, false);
                    actions.Add(new RuleAction(target => call(target)));
                }
            }
            return actions;
        }

        private Func<object, object> ParseCall(string text, bool condition)
        {
            Match call = _call.Match(text);
            // GetMethod by name alone throws AmbiguousMatchException when the method is
            // overloaded.
            MethodInfo method = call.Success ? _type.GetMethod(call.Groups[1].Value) : null;
            MatchCollection values = call.Success ? _argument.Matches(call.Groups[2].Value) : null;
            // values is null only when the match failed, and then method is null too, so the check
            // never reads a null collection.
            if (method == null || (condition && method.ReturnType != typeof(bool)) || values.Count != method.GetParameters().Length)
            {
                throw new ArgumentException("The rule text '" + text + "' is no fitting call of a method of " + _type.Name + ".");
            }

            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                string value = values[i].Value.Trim();
                // Quoted text is passed as a string whatever the parameter type, with every
                // leading and trailing quote trimmed. Other text converts with the invariant
                // culture, so 1.5 reads the same everywhere.
                arguments[i] = value.StartsWith("\"")
                    ? value.Trim('"')
                    : Convert.ChangeType(value, parameters[i].ParameterType, CultureInfo.InvariantCulture);
            }
            // The arguments are built once and shared by every run of the rule.
            return target => method.Invoke(target, arguments);
        }
    }
}
