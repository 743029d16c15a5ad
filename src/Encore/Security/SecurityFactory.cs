namespace Encore.Security
{
    /// <summary>
    /// Hands out the one security object of the business layer.
    /// </summary>
    public static class SecurityFactory
    {
        private static readonly SecurityBase _instance = new EncoreSecurity();

        /// <summary>
        /// The security object that signs users in and answers authorisation questions.
        /// </summary>
        public static SecurityBase GetSecurityBaseInstance()
        {
            return _instance;
        }
    }
}
