namespace Encore.BL.Facades
{
    /// <summary>
    /// Responsible for holding methods that are available for upper layers to call to get system level information
    /// </summary>
    public static class SystemFacade
    {
        #region Methods
        /// <summary>
        /// To get the schema version from the database. This is done to ensure the compatibility of schema version
        /// which may have to be done in applications in future
        /// </summary>
        /// <returns></returns>
        public static string GetCurrectDatabaseVersion()
        {
            // A new AppConfigFacade is taken from its factory on every call, and its version
            // string is returned unchanged.
            return AppConfigFacade.Factory().GetCurrentDatabaseVersion();
        }
        #endregion
    }
}
