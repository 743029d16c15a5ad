/*
 * Keeps an in-memory dictionary of grid definitions read from the GridSettings table, and stores
 * named column views for those grids in an SQLite database. LoadGridSettings must run before the
 * other grid and view methods, because they resolve grid names and ids through that shared static
 * dictionary. GetGridViewList, GetDefaultGridView and ModifyGridView use the looked-up settings
 * directly. View reads and writes are scoped to the signed-in identity's company and, for user
 * views, its user id, read again on every call. A company's default view falls back to the view
 * stored under company 0 when the company has set none.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface.Settings;
using Encore.DataContainers.Security;
using Encore.DataContainers.Settings;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of grids and their named views, for the signed-in user's company.
    /// </summary>
    public class SettingsDataAccess : ISettingsDataAccess
    {
        /// <summary>
        /// Column list read by GetGridView; each name must match a property read from the dynamic
        /// row there.
        /// </summary>
        private const string ViewColumns =
            "GridViewID, GridSettingsID, GridViewName, GridViewType, GridViewOwner, Columns, SortColumn, SortDescending";

        /// <summary>
        /// Static, so every instance shares one map keyed by GridName with the default
        /// case-sensitive comparer; LoadGridSettings swaps in a whole new dictionary.
        /// </summary>
        private static Dictionary<string, GridSettings> _gridSettings = new Dictionary<string, GridSettings>();

        /// <summary>
        /// Resolved on each access, so every query uses whoever is signed in when it runs.
        /// </summary>
        private static EncoreIdentity Identity
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentIdentity; }
        }

        #region Grids

        public void LoadGridSettings()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // ToDictionary throws if two rows share a GridName. The field is reassigned only
                // after all rows are read, so a failed query leaves the previous map in place.
                // Columns is split on commas without trimming, so "A, B" yields "A" and " B".
                _gridSettings = connection.Query("SELECT GridSettingsID, GridName, Columns FROM GridSettings")
                    .Select(row => new GridSettings
                    {
                        GridSettingsID = (int)row.GridSettingsID,
                        GridName = (string)row.GridName,
                        AvailableColumns = ((string)row.Columns).Split(',').ToList()
                    })
                    .ToDictionary(g => g.GridName);
            }
        }

        public IList<NLMSupportedGrids> GetSupportedGrids()
        {
            // Each grid id is cast to the enum and the list is sorted by that numeric value.
            return _gridSettings.Values.Select(g => (NLMSupportedGrids)g.GridSettingsID).OrderBy(g => g).ToList();
        }

        public GridSettings GetGridSettings(string gridName)
        {
            GridSettings settings;
            // Returns null for a name that was not loaded; a null name makes TryGetValue throw
            // ArgumentNullException.
            return _gridSettings.TryGetValue(gridName, out settings) ? settings : null;
        }

        private static GridSettings GetGridSettings(int gridSettingsId)
        {
            // Linear scan over the loaded grids; returns null when no grid has this id.
            return _gridSettings.Values.FirstOrDefault(g => g.GridSettingsID == gridSettingsId);
        }

        #endregion

        #region Views

        /// <summary>
        /// The grid name must already be loaded, since the looked-up settings are used without a
        /// null check.
        /// </summary>
        public IDictionary<int, string> GetGridViewList(string gridName, GridViewType type)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Type 0 returns both kinds of view, 1 returns type-1 views of the current company
                // or of company 0, and 2 returns type-2 views of the current company and user. For
                // example, type 2 lists only the signed-in user's own views. Sorting by name then
                // id keeps the dictionary's insertion order stable when names repeat.
                return connection.Query(
                    @"SELECT GridViewID, GridViewName FROM GridView
                      WHERE GridSettingsID = @gridSettingsId
                        AND ((@type IN (0, 1) AND GridViewType = 1 AND CompanyId IN (0, @companyId))
                          OR (@type IN (0, 2) AND GridViewType = 2 AND CompanyId = @companyId AND UserId = @userId))
                      ORDER BY GridViewName, GridViewID",
                    new { gridSettingsId = GetGridSettings(gridName).GridSettingsID, type = (int)type, companyId = Identity.CompanyId, userId = Identity.UserId })
                    .ToDictionary(row => (int)row.GridViewID, row => (string)row.GridViewName);
            }
        }

        public int GetCompanyGridViewDefault(NLMSupportedGrids nlmSupportedGrid)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // COALESCE prefers the company's own default and falls back to the company-0 view
                // of the grid. When neither exists the scalar is NULL, which Dapper turns into 0.
                // The enum value is used directly as the GridSettingsID.
                return connection.ExecuteScalar<int>(
                    @"SELECT COALESCE(
                        (SELECT GridViewID FROM CompanyGridDefault WHERE CompanyId = @companyId AND GridSettingsID = @grid),
                        (SELECT GridViewID FROM GridView WHERE CompanyId = 0 AND GridSettingsID = @grid))",
                    new { companyId = Identity.CompanyId, grid = (int)nlmSupportedGrid });
            }
        }

        public void SetCompanyGridViewDefault(NLMSupportedGrids nlmSupportedGrid, int viewID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // INSERT OR REPLACE overwrites an earlier default only when the new row conflicts
                // on a unique or primary key. The view id is not checked against the grid or the
                // company.
                connection.Execute(
                    "INSERT OR REPLACE INTO CompanyGridDefault (CompanyId, GridSettingsID, GridViewID) VALUES (@companyId, @grid, @viewID)",
                    new { companyId = Identity.CompanyId, grid = (int)nlmSupportedGrid, viewID });
            }
        }

        public GridView GetGridView(int gridViewID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                dynamic row = connection.QuerySingleOrDefault(
                    "SELECT " + ViewColumns + " FROM GridView WHERE GridViewID = @gridViewID", new { gridViewID });
                // An unknown view id yields null.
                if (row == null)
                {
                    return null;
                }
                // Settings is null when the view's grid is not among the loaded grids, and any
                // non-zero SortDescending value reads as true.
                return new GridView
                {
                    GridViewID = (int)row.GridViewID,
                    GridViewName = (string)row.GridViewName,
                    GridViewType = (GridViewType)(int)row.GridViewType,
                    GridViewOwner = (int)row.GridViewOwner,
                    Settings = GetGridSettings((int)row.GridSettingsID),
                    Columns = ((string)row.Columns).Split(',').ToList(),
                    SortColumn = (string)row.SortColumn,
                    SortDescending = row.SortDescending != 0
                };
            }
        }

        public GridView GetDefaultGridView(string gridName)
        {
            // Chains name, grid id, enum, default view id and view. If no default exists, id 0 is
            // looked up, which returns null unless a view has id 0.
            return GetGridView(GetCompanyGridViewDefault((NLMSupportedGrids)GetGridSettings(gridName).GridSettingsID));
        }

        public int ModifyGridView(GridView view)
        {
            // One parameter object serves both the insert and the update. A null Columns list
            // stores every available column of the grid. UserId is 0 for every type other than
            // UserView, so changing a view's type away from a user view clears its user.
            var parameters = new
            {
                view.GridViewID,
                GridSettingsID = view.Settings.GridSettingsID,
                view.GridViewName,
                GridViewType = (int)view.GridViewType,
                view.GridViewOwner,
                Columns = string.Join(",", view.Columns ?? view.Settings.AvailableColumns),
                view.SortColumn,
                view.SortDescending,
                CompanyId = Identity.CompanyId,
                UserId = view.GridViewType == GridViewType.UserView ? Identity.UserId : 0
            };
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // An id of zero or less marks a new view, and RETURNING hands back the generated
                // id.
                if (view.GridViewID <= 0)
                {
                    return connection.ExecuteScalar<int>(
                        @"INSERT INTO GridView (GridSettingsID, CompanyId, UserId, GridViewName, GridViewType, GridViewOwner, Columns, SortColumn, SortDescending)
                          VALUES (@GridSettingsID, @CompanyId, @UserId, @GridViewName, @GridViewType, @GridViewOwner, @Columns, @SortColumn, @SortDescending)
                          RETURNING GridViewID",
                        parameters);
                }
                // The update matches only views of the current company, so company-0 views and
                // other companies' views are untouched. GridSettingsID is not changed.
                int changed = connection.Execute(
                    @"UPDATE GridView SET GridViewName = @GridViewName, GridViewType = @GridViewType, UserId = @UserId, GridViewOwner = @GridViewOwner,
                             Columns = @Columns, SortColumn = @SortColumn, SortDescending = @SortDescending
                      WHERE GridViewID = @GridViewID AND CompanyId = @CompanyId",
                    parameters);
                // Returns 0 when no row matched, otherwise the caller's id.
                return changed > 0 ? view.GridViewID : 0;
            }
        }

        public bool DeleteGridView(int gridViewID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                int companyId = Identity.CompanyId;
                // Default rows pointing at the view are removed first, so
                // GetCompanyGridViewDefault does not return a deleted view. If the current
                // company's default points at a company-0 view, that default is still removed
                // while the view remains and the method returns false.
                connection.Execute("DELETE FROM CompanyGridDefault WHERE CompanyId = @companyId AND GridViewID = @gridViewID",
                    new { companyId, gridViewID });
                return connection.Execute("DELETE FROM GridView WHERE GridViewID = @gridViewID AND CompanyId = @companyId",
                    new { companyId, gridViewID }) > 0;
            }
        }

        #endregion
    }
}
