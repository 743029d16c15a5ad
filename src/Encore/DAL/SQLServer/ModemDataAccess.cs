/*
 * Searches modems by a substring of either the owning company's name or the serial number, and
 * orders the results by serial number.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface.ProductSupport;
using Encore.DataContainers.RDAS;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    public class ModemDataAccess : IModemDataAccess
    {
        public IList<Modem> GetModems(ModemSearchFilterType filterType, string filterValue)
        {
            string column = filterType == ModemSearchFilterType.CompanyName ? "c.Name" : "m.SerialNumber";
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The filter is wrapped in % wildcards, so "12" matches any value that contains
                // 12. A null filter becomes "%%" and matches every non-null value.
                return connection.Query<Modem>(
                    @"SELECT m.SerialNumber, m.CompanyId FROM Modem m JOIN Company c ON c.CompanyId = m.CompanyId
                      WHERE " + column + " LIKE @pattern ORDER BY m.SerialNumber",
                    new { pattern = "%" + filterValue + "%" }).ToList();
            }
        }
    }
}
