using Encore.DataContainers.People;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of persons.
    /// </summary>
    public interface IPersonDataAccess
    {
        /// <summary>The person of a user; null when there is none.</summary>
        PersonData GetPersonData(int userId);
    }
}
