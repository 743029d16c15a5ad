namespace Encore.Exception
{
    /// <summary>Thrown when the business layer is given an argument its rules refuse.</summary>
    public class ArgumentException : System.ArgumentException
    {
        /// <summary>Creates the exception with its message and the name of the argument.</summary>
        public ArgumentException(string message, string paramName)
            : base(message, paramName)
        {
        }
    }
}
