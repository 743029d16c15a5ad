namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the installation's configuration.
    /// </summary>
    public interface IAppConfigDataAccess
    {
        /// <summary>The schema version the database records.</summary>
        string GetCurrentDatabaseVersion();

        /// <summary>The value of a system setting; null when it is not set.</summary>
        string GetSystemSetting(string name);
    }
}
