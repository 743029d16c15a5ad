namespace Encore.DataContainers.Settings
{
    /// <summary>
    /// The grids whose views can be named and saved (named list management); each value is the grid's GridSettingsID.
    /// </summary>
    public enum NLMSupportedGrids
    {
        PatientSearch = 1,
        UserSearch = 2,
        OfficeSearch = 3
    }

    /// <summary>
    /// Whose a grid view is: the company's or one user's; All asks for both.
    /// </summary>
    public enum GridViewType
    {
        All = 0,
        Company = 1,
        UserView = 2
    }
}
