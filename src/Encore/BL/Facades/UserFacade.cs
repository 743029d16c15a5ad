namespace Encore.BL.Facades
{
    /// <summary>
    /// The business object of users as other facades use it.
    /// </summary>
    public class UserFacade
    {
        /// <summary>
        /// Creates a UserFacade.
        /// </summary>
        public static UserFacade Factory()
        {
            return new UserFacade();
        }
    }
}
