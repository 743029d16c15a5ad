using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface.SupplyReplacement;
using Encore.DataContainers;
using Encore.DataContainers.SR;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of supply replacement: company settings (SRCompany), outreach accounts and the list items
    /// supply replacement offers (SREquipment).
    /// </summary>
    public class SupplyReplacementDataAccess : ISupplyReplacementDataAccess
    {
        public void EnableCompanyForSR(SRCompany company)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute(
                    "INSERT OR REPLACE INTO SRCompany (CompanyId, SystemSREnabled, OutreachAccountId) VALUES (@CompanyId, @SystemSREnabled, @OutreachAccountId)",
                    company);
            }
        }

        public SRCompany GetSupplyReplacementCompanySettings(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QuerySingleOrDefault<SRCompany>(
                    "SELECT CompanyId, SystemSREnabled, OutreachAccountId FROM SRCompany WHERE CompanyId = @companyId", new { companyId });
            }
        }

        public IEnumerable<SROutreachEngineAccount> GetSROutreachEngineAccounts()
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<SROutreachEngineAccount>("SELECT AccountId, Name FROM SROutreachEngineAccount ORDER BY Name").ToList();
            }
        }

        public List<SREquipment> GetEquipmentList(int companyId, EquipmentType equipmentType)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Query<SREquipment>(
                    @"SELECT l.ListItemId AS EquipmentId, l.Name AS Description, e.ListItemId IS NOT NULL AS IsEnabled
                      FROM ListItem l LEFT JOIN SREquipment e ON e.CompanyId = l.CompanyId AND e.ListItemId = l.ListItemId
                      WHERE l.CompanyId = @companyId AND l.ListType = @equipmentType AND l.IsActive = 1 AND l.IsDeleted = 0
                      ORDER BY l.Name",
                    new { companyId, equipmentType = (int)equipmentType }).ToList();
            }
        }

        public void UpdateEquipments(int companyId, List<SREquipment> equipments)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                foreach (SREquipment equipment in equipments)
                {
                    var item = new { companyId, equipment.EquipmentId, equipment.IsEnabled };
                    if (!connection.ExecuteScalar<bool>("SELECT EXISTS (SELECT 1 FROM ListItem WHERE ListItemId = @EquipmentId AND CompanyId = @companyId)", item))
                    {
                        throw new ArgumentException("Item " + equipment.EquipmentId + " is not on the lists of company " + companyId + ".", "equipments");
                    }
                    connection.Execute(
                        @"DELETE FROM SREquipment WHERE CompanyId = @companyId AND ListItemId = @EquipmentId;
                          INSERT INTO SREquipment (CompanyId, ListItemId) SELECT @companyId, @EquipmentId WHERE @IsEnabled;", item);
                }
            }
        }
    }
}
