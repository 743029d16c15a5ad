namespace Encore.BL.Facades
{
    /// <summary>
    /// The business object of offices as other facades use it.
    /// </summary>
    public class OfficeFacade
    {
        /// <summary>
        /// Which offices a list holds, by their state.
        /// </summary>
        public enum OfficeStateFilter
        {
            Active,
            Inactive,
            ActiveAndInactiveOffices
        }
    }
}
