using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;

namespace Encore.BL.Device
{
    /// <summary>
    /// The business object of a company's equipment: masks, humidifiers and accessories.
    /// </summary>
    public class DeviceFacade
    {
        /// <summary>
        /// This is resolved per instance, and Factory makes a new instance on every call.
        /// </summary>
        private readonly IListDataAccess _listDataAccess = (IListDataAccess)DIContext.GetObject("ListDataAccess");

        public static DeviceFacade Factory()
        {
            return new DeviceFacade();
        }

        /// <summary>The active items of the user's company's equipment list, with their names as data values.</summary>
        public List<GenericListItem> GetEquipmentList(string userName, EquipmentType equipmentType)
        {
            // The cast needs each EquipmentType value to equal the ListTypes value of the same
            // list. The item's DataID becomes the Id.
            return _listDataAccess.GetActiveListItems((ListTypes)equipmentType).Select(i => new GenericListItem { Id = i.DataID, DataValue = i.Name }).ToList();
        }

        /// <summary>Adds an accessory to the company's list and returns its id.</summary>
        public int AddAccessory(EncoreListItem item)
        {
            return _listDataAccess.AddListItem(item, ListTypes.AccessoryList);
        }

        /// <summary>Adds a humidifier to the company's list and returns its id.</summary>
        public int AddHumidifier(EncoreListItem item)
        {
            return _listDataAccess.AddListItem(item, ListTypes.HumidifierList);
        }

        /// <summary>Adds a mask to the company's list and returns its id.</summary>
        public int AddMask(EncoreListItem item)
        {
            return _listDataAccess.AddListItem(item, ListTypes.MaskList);
        }
    }
}
