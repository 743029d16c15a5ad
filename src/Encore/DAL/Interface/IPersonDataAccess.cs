using Encore.DataContainers.People;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Looked up by user id, not by person id.
    /// </summary>
    public interface IPersonDataAccess
    {
        /// <summary>The person of a user; null when there is none.</summary>
        PersonData GetPersonData(int userId);
    }
}
