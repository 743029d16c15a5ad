namespace Encore.BL
{
    /// <summary>
    /// The business object of a company's lists.
    /// </summary>
    public class ListFacade
    {
        /// <summary>
        /// Creates a ListFacade.
        /// </summary>
        public static ListFacade Factory()
        {
            return new ListFacade();
        }
    }
}
