/*
 * Reads and writes the lists of the signed-in user's company. GetListTable maps a list type to its
 * table, id column and name expression. ListCondition, QueryItems and SetListItem build their SQL
 * from that mapping, so a new list type with its own table means extending the switch. Any type
 * the switch does not name is a simple list stored in ListItem, whose rows are also filtered by
 * ListType. The company comes from the current security instance, except in the pair queries,
 * which take it as an argument.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of the signed-in user's company's lists: the simple lists share the ListItem table,
    /// insurance providers, physicians and sleep labs are read from their own tables.
    /// </summary>
    public class ListDataAccess : IListDataAccess
    {
        #region List tables

        /// <summary>The table, id column and name expression of a list; the simple lists also filter on ListType.</summary>
        internal static void GetListTable(ListTypes listType, out string table, out string idColumn, out string nameExpression)
        {
            // Only these three types have tables of their own; masks, humidifiers, accessories and
            // every other type fall to the default ListItem case.
            switch (listType)
            {
                case ListTypes.InsuranceProviderList:
                    table = "InsuranceProvider";
                    idColumn = "ProviderId";
                    nameExpression = "Name";
                    break;
                case ListTypes.PhysicianList:
                    // The physician "table" is a join so that the name can come from Person.
                    // SetListItem keeps only the part before the first space when it updates.
                    table = "Physician JOIN Person USING (PersonId, CompanyId)";
                    idColumn = "PersonId";
                    nameExpression = "LastName || ', ' || FirstName";
                    break;
                case ListTypes.SleepLabList:
                    table = "SleepLab";
                    idColumn = "SleepLabId";
                    nameExpression = "Name";
                    break;
                default:
                    table = "ListItem";
                    idColumn = "ListItemId";
                    nameExpression = "Name";
                    break;
            }
        }

        /// <summary>The condition that picks a list's rows of a company (@companyId, @listType).</summary>
        internal static string ListCondition(ListTypes listType)
        {
            string table, idColumn, nameExpression;
            GetListTable(listType, out table, out idColumn, out nameExpression);
            // Only ListItem rows carry a ListType. The other tables hold a single list each, so
            // the company alone picks their rows.
            return table == "ListItem" ? "CompanyId = @companyId AND ListType = @listType" : "CompanyId = @companyId";
        }

        private static int CurrentCompanyId
        {
            // Read on each use, so every query sees the user who is signed in at call time.
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID; }
        }

        #endregion

        public IList<EncoreListItem> GetListItems(ListTypes listType)
        {
            return QueryItems(listType, "IsDeleted = 0");
        }

        public IList<EncoreListItem> GetActiveListItems(ListTypes listType)
        {
            return QueryItems(listType, "IsDeleted = 0 AND IsActive = 1");
        }

        private static IList<EncoreListItem> QueryItems(ListTypes listType, string stateCondition)
        {
            string table, idColumn, nameExpression;
            GetListTable(listType, out table, out idColumn, out nameExpression);
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Only ListItem has a Model column, so it is selected just for simple lists. ORDER
                // BY 2 sorts by the name expression, for example "LastName, FirstName" for
                // physicians.
                return connection.Query<EncoreListItem>(
                    "SELECT " + idColumn + " AS DataID, " + nameExpression + " AS Name, ExternalId AS ExternalID, IsActive, IsDeleted" + (table == "ListItem" ? ", Model" : "") + " FROM " + table +
                    " WHERE " + ListCondition(listType) + " AND " + stateCondition + " ORDER BY 2",
                    new { companyId = CurrentCompanyId, listType = (int)listType }).ToList();
            }
        }

        public IList<EncorePair<int, string>> GetAllMasks(int companyId)
        {
            return QueryPairs(companyId, ListTypes.MaskList);
        }

        public IList<EncorePair<int, string>> GetAllHumidifiers(int companyId)
        {
            return QueryPairs(companyId, ListTypes.HumidifierList);
        }

        public IList<EncorePair<int, string>> GetAllAccessories(int companyId)
        {
            return QueryPairs(companyId, ListTypes.AccessoryList);
        }

        /// <summary>The active items of a company's simple list: id and name, by name.</summary>
        private static IList<EncorePair<int, string>> QueryPairs(int companyId, ListTypes listType)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Unlike QueryItems, the company here is the caller's argument, and only active,
                // undeleted rows come back.
                return connection.Query<EncorePair<int, string>>(
                    "SELECT ListItemId AS First, Name AS Second FROM ListItem WHERE " + ListCondition(listType) + " AND IsDeleted = 0 AND IsActive = 1 ORDER BY Name",
                    new { companyId, listType = (int)listType }).ToList();
            }
        }

        public IList<GenericListItem> GetClinicians()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Lists active users of the current company who hold role id 2; a user's id is
                // joined to its Person row as the person id.
                return connection.Query<GenericListItem>(
                    @"SELECT u.UserId AS Id, p.LastName || ', ' || p.FirstName AS DataValue FROM Users u JOIN Person p ON p.PersonId = u.UserId
                      WHERE u.CompanyId = @companyId AND u.IsActive = 1 AND EXISTS (SELECT 1 FROM UserRole r WHERE r.UserId = u.UserId AND r.RoleId = 2)
                      ORDER BY 2",
                    new { companyId = CurrentCompanyId }).ToList();
            }
        }

        public int AddListItem(EncoreListItem item, ListTypes listType)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Inserts into ListItem under the current company, then writes the new id back
                // into item.DataID as well as returning it.
                item.DataID = connection.ExecuteScalar<int>(
                    @"INSERT INTO ListItem (CompanyId, ListType, Name, ExternalId, IsActive, IsDeleted, Model)
                      VALUES (@companyId, @listType, @Name, @ExternalID, @IsActive, @IsDeleted, @Model) RETURNING ListItemId",
                    new { companyId = CurrentCompanyId, listType = (int)listType, item.Name, item.ExternalID, item.IsActive, item.IsDeleted, item.Model });
                return item.DataID;
            }
        }

        public void SetListItem(EncoreListItem item, ListTypes listType)
        {
            string table, idColumn, nameExpression;
            GetListTable(listType, out table, out idColumn, out nameExpression);
            // Name and model change only for simple lists. For providers, physicians and sleep
            // labs, only ExternalId, IsActive and IsDeleted are written.
            string setName = table == "ListItem" ? "Name = @Name, Model = @Model, " : string.Empty;
            // Strips the join from the physician table: "Physician JOIN Person USING (PersonId,
            // CompanyId)" becomes "Physician", giving "UPDATE Physician ... WHERE PersonId =
            // @DataID AND CompanyId = @companyId".
            string updated = table.Split(' ')[0];
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The list condition keeps the update inside the current company, and inside the
                // list type for ListItem, so an id of another company's row changes nothing.
                connection.Execute(
                    "UPDATE " + updated + " SET " + setName + "ExternalId = @ExternalID, IsActive = @IsActive, IsDeleted = @IsDeleted" +
                    " WHERE " + idColumn + " = @DataID AND " + ListCondition(listType),
                    new { item.DataID, item.Name, item.ExternalID, item.IsActive, item.IsDeleted, item.Model, companyId = CurrentCompanyId, listType = (int)listType });
            }
        }
    }
}
