namespace Encore.DataContainers.Security
{
    /// <summary>What a user may do with a record, each level allowing the ones below it.</summary>
    public enum AccessLevelTypes
    {
        None = 0,
        View = 1,
        Edit = 2,
        Delete = 3
    }
}
