namespace Encore.DataContainers.Settings
{
    /// <summary>
    /// A named, saved view of a grid: which grid, and how its rows are sorted.
    /// </summary>
    public class GridView
    {
        public int GridViewID { get; set; }
        public string GridViewName { get; set; }

        /// <summary>The column the rows are sorted by; empty for the grid's own order.</summary>
        public string SortColumn { get; set; }

        /// <summary>True to sort from the highest value down.</summary>
        public bool SortDescending { get; set; }
    }
}
