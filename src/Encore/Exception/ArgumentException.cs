namespace Encore.Exception
{
    /// <summary>Thrown when the business layer is given an argument its rules refuse.</summary>
    public class ArgumentException : System.ArgumentException
    {
        /// <summary>
        /// Shares its name with System.ArgumentException, so code that imports both namespaces must
        /// qualify it; a catch of the System type also takes it.
        /// </summary>
        public ArgumentException(string message, string paramName)
            : base(message, paramName)
        {
        }
    }
}
