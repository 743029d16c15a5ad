using Encore.DAL.Interface;
using Encore.DI;

namespace Encore.BL.Facades
{
    /// <summary>
    /// The installation's configuration as the business layer reads it.
    /// </summary>
    public class AppConfigFacade
    {
        private readonly IAppConfigDataAccess _appConfigDataAccess = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");

        /// <summary>
        /// Creates an AppConfigFacade.
        /// </summary>
        public static AppConfigFacade Factory()
        {
            return new AppConfigFacade();
        }

        /// <summary>
        /// The schema version the database records.
        /// </summary>
        public string GetCurrentDatabaseVersion()
        {
            return _appConfigDataAccess.GetCurrentDatabaseVersion();
        }
    }
}
