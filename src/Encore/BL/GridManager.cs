using Encore.DAL.Interface.Settings;
using Encore.DataContainers.Settings;
using Encore.DI;

namespace Encore.BL
{
    /// <summary>
    /// Grids and their saved views.
    /// </summary>
    public class GridManager
    {
        /// <summary>
        /// Resolved once per instance from the DI container by name; a registration of another type
        /// makes the constructor throw on the cast.
        /// </summary>
        private readonly ISettingsDataAccess _settingsDataAccess = (ISettingsDataAccess)DIContext.GetObject("SettingsDataAccess");

        /// <summary>A view by its id; null when there is none.</summary>
        public GridView GetGridView(int gridViewID)
        {
            return _settingsDataAccess.GetGridView(gridViewID);
        }

        /// <summary>The company's default view of a grid.</summary>
        public GridView GetGridView(string gridName)
        {
            return _settingsDataAccess.GetDefaultGridView(gridName);
        }

        /// <summary>
        /// The grid's settings by name, as the settings store returns them.
        /// </summary>
        public GridSettings GetGridSettings(string gridName)
        {
            return _settingsDataAccess.GetGridSettings(gridName);
        }
    }
}
