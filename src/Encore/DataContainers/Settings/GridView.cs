using System.Collections.Generic;

namespace Encore.DataContainers.Settings
{
    /// <summary>
    /// A named, saved view of a grid: whose it is, which columns it shows and how its rows are sorted.
    /// </summary>
    public class GridView
    {
        public int GridViewID { get; set; }
        public string GridViewName { get; set; }
        public GridViewType GridViewType { get; set; }

        /// <summary>The company or user the view belongs to; -1 for a company's default view.</summary>
        public int GridViewOwner { get; set; }

        /// <summary>The grid the view is of.</summary>
        public GridSettings Settings { get; set; }

        /// <summary>The columns shown, in order.</summary>
        public IList<string> Columns { get; set; }

        /// <summary>The column the rows are sorted by; empty for the grid's own order.</summary>
        public string SortColumn { get; set; }

        /// <summary>True to sort from the highest value down.</summary>
        public bool SortDescending { get; set; }
    }
}
