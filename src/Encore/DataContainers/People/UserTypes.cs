namespace Encore.DataContainers.People
{
    /// <summary>Which users a list holds, by their state.</summary>
    public enum UserStatus
    {
        /// <summary>
        /// All is 0, the default, so an unset status filter lists every user.
        /// </summary>
        All = 0,
        Active = 1,
        Inactive = 2
    }

    /// <summary>What a physician search compares its text with.</summary>
    public enum PhysicianSearchType
    {
        LastName = 0,
        FirstName = 1,
        GroupPractice = 2
    }

    public enum PasswordChangeReason
    {
        UserRequested = 0,
        UserExpired = 1
    }

    /// <summary>What a product-support user search compares its text with.</summary>
    public enum UserSearchOptions
    {
        UserName = 0,
        FirstName = 1,
        LastName = 2
    }
}
