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
        OfficeDeleted = 4
    }
}
