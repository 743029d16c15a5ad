using System.Collections.Generic;
using Encore.DataContainers;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the signed-in user's company's lists.
    /// </summary>
    public interface IListDataAccess
    {
        /// <summary>The items of a list that are not deleted, active or not.</summary>
        IList<EncoreListItem> GetListItems(ListTypes listType);

        /// <summary>
        /// The active subset of GetListItems. Deleted items come back from neither, while inactive
        /// ones come back only from GetListItems.
        /// </summary>
        IList<EncoreListItem> GetActiveListItems(ListTypes listType);

        /// <summary>The active clinicians of the company, named "LastName, FirstName".</summary>
        IList<GenericListItem> GetClinicians();

        /// <summary>Adds an item to one of the simple lists (accessories, contact reasons and types, devices with their model, humidifiers, masks) and returns its id.</summary>
        int AddListItem(EncoreListItem item, ListTypes listType);

        /// <summary>Stores an item's name, external ID and state; providers, physicians and sleep labs keep their names.</summary>
        void SetListItem(EncoreListItem item, ListTypes listType);

        /// <summary>The company's active masks: id and name.</summary>
        IList<EncorePair<int, string>> GetAllMasks(int companyId);

        /// <summary>The company's active humidifiers: id and name.</summary>
        IList<EncorePair<int, string>> GetAllHumidifiers(int companyId);

        /// <summary>The company's active accessories: id and name.</summary>
        IList<EncorePair<int, string>> GetAllAccessories(int companyId);
    }
}
