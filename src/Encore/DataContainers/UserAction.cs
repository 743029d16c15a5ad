namespace Encore.DataContainers
{
    /// <summary>
    /// The user actions written to the audit log.
    /// </summary>
    public enum UserAction
    {
        ChangePassword = 1,
        OfficeCreated = 2,
        ChangedOfficeInformation = 3,
        OfficeDeleted = 4,
        ChangeCompanyInfo = 5,
        ChangeGridDefault = 6,
        DeleteGridView = 7,
        UpdateGridView = 8,
        AddNewGridView = 9
    }
}
