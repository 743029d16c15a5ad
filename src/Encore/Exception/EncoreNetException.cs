namespace Encore.Exception
{
    /// <summary>
    /// Thrown when the business layer is asked for something its rules do not allow.
    /// </summary>
    public class EncoreNetException : System.Exception
    {
        /// <summary>
        /// Derives from System.Exception directly, so a catch of ArgumentException or
        /// SecurityException does not take it.
        /// </summary>
        public EncoreNetException(string message)
            : base(message)
        {
        }
    }
}
