using System;

namespace Encore.BL.DeviceDefinition.Parser
{
    /// <summary>
    /// The type that presentation rules run on, as the rule parser takes it.
    /// </summary>
    public class RuleType
    {
        /// <summary>
        /// The type is kept as given; the parser looks up on it the methods that rule text names.
        /// </summary>
        public RuleType(Type type)
        {
            Type = type;
        }

        /// <summary>The type whose methods the rule text calls.</summary>
        public Type Type { get; private set; }
    }
}
