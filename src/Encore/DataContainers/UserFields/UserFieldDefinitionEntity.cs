namespace Encore.DataContainers.UserFields
{
    /// <summary>
    /// The kinds of record a company can define its own fields for.
    /// </summary>
    public enum UserFieldDefinitionEntity
    {
        Patient = 1,
        User = 2,
        Office = 3
    }
}
