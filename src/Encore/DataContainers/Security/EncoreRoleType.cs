namespace Encore.DataContainers.Security
{
    /// <summary>
    /// The roles a user can hold; each value is the role's id in the Role table.
    /// </summary>
    public enum EncoreRoleType
    {
        SystemAdministrator = 1,
        Clinician = 2,
        ProductSupport = 3,
        Physician = 4,
        ClinicalAssistant = 5
    }
}
