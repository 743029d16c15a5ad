using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.BL.DeviceDefinition.Parser;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of therapy devices.
    /// </summary>
    public class DeviceDataAccess : IDeviceDataAccess
    {
        /// <summary>
        /// The models of the company's device list that the device definitions name for the mode, category and dual mode.
        /// </summary>
        public IList<string> GetSupportedDevice(string modeID, string deviceCategory, bool deviceSupportsDualMode, bool sortByUserDefinedOrder)
        {
            List<string> models = DeviceDefinitionUtilities.GetModelsSupportingMode(modeID, deviceCategory, deviceSupportsDualMode);
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<string>(
                    @"SELECT Model FROM ListItem
                      WHERE CompanyId = @companyId AND ListType = @listType AND IsActive = 1 AND IsDeleted = 0 AND Model IN @models
                      ORDER BY " + (sortByUserDefinedOrder ? "ListItemId" : "Name"),
                    new { companyId = SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, listType = (int)ListTypes.DeviceList, models }).ToList();
            }
        }
    }
}
