using System.Collections.Generic;

namespace Encore.DataContainers.Settings
{
    /// <summary>
    /// A grid and the columns it can show.
    /// </summary>
    public class GridSettings
    {
        public int GridSettingsID { get; set; }
        public string GridName { get; set; }
        public IList<string> AvailableColumns { get; set; }
    }
}
