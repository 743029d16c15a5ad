/*
 * The outcomes a sign-in attempt can have; zero means it succeeded.
 */
namespace Encore.DataContainers.Security
{
    public enum AuthenticationResult
    {
        Successful = 0,
        NotFound = 1,
        InvalidPassword = 2,
        AccountLocked = 3,
        AccountInactive = 4
    }
}
