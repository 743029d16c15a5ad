using System;

namespace Encore.Exception
{
    /// <summary>
    /// Thrown when the signed-in user may not do what was asked, or when sign-in itself is refused.
    /// </summary>
    public class SecurityException : System.Exception
    {
        public SecurityException(string message)
            : base(message)
        {
        }

        /// <summary>Creates the exception with its message and the type that refused access.</summary>
        public SecurityException(string message, Type source)
            : base(message)
        {
            // Source names the refusing type; a null type leaves Source at its default.
            Source = source != null ? source.FullName : null;
        }
    }
}
