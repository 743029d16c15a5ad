using System.Collections.Generic;
using Encore.DataContainers.Settings;

namespace Encore.DAL.Interface.Settings
{
    /// <summary>
    /// Data access of grids and their named views, for the signed-in user's company.
    /// </summary>
    public interface ISettingsDataAccess
    {
        /// <summary>Reads the grids and their columns into memory.</summary>
        void LoadGridSettings();

        IList<NLMSupportedGrids> GetSupportedGrids();

        GridSettings GetGridSettings(string gridName);

        /// <summary>The views of a grid the user may pick, by id: the company's, the user's own, or both.</summary>
        IDictionary<int, string> GetGridViewList(string gridName, GridViewType type = GridViewType.All);

        /// <summary>The company's default view of the grid, else the grid's own default view.</summary>
        int GetCompanyGridViewDefault(NLMSupportedGrids nlmSupportedGrid);

        void SetCompanyGridViewDefault(NLMSupportedGrids nlmSupportedGrid, int viewID);

        /// <summary>A view; null when there is none.</summary>
        GridView GetGridView(int gridViewID);

        /// <summary>The company's default view of the grid.</summary>
        GridView GetDefaultGridView(string gridName);

        /// <summary>Adds a view (id 0 or less) or stores its changes; returns its id, 0 when nothing was stored.</summary>
        int ModifyGridView(GridView view);

        /// <summary>Deletes a view of the company; false when there was none.</summary>
        bool DeleteGridView(int gridViewID);
    }
}
