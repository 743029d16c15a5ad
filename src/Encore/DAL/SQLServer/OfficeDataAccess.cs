/*
 * Reads and writes a company's offices: briefs, details, Office objects with addresses, logos,
 * lookups by name, external id or guid, and paged searches. Every method opens and disposes its
 * own connection. GetAllOffices first reads ids and then loads each office through GetOfficeInfo,
 * so it runs one extra query per office. Single-value lookups return the type's default, such as
 * 0, when no row matches. Removal only clears IsActive, so a removed office is still found by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Settings;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    public class OfficeDataAccess : IOfficeDataAccess
    {
        /// <summary>
        /// The columns that GetOfficeDetail reads into an OfficeDetail.
        /// </summary>
        private const string DetailColumns =
            "OfficeId, CompanyId, OfficeGuid, Name, ExternalId, OfficeType, Address, City, State, PostalCode, Phone, IsActive";

        /// <summary>
        /// The sort columns the search accepts. Any other requested column falls back to Name, so
        /// caller text never reaches the concatenated ORDER BY.
        /// </summary>
        private static readonly string[] _sortColumns = { "Name", "ExternalId", "City", "State", "PostalCode" };

        public List<OfficeBrief> GetOfficeBriefs(int companyId, OfficeTypes? officeType, bool? active)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A null officeType or active drops that filter; the cast to int? keeps a null
                // type as SQL NULL.
                return connection.Query<OfficeBrief>(
                    @"SELECT OfficeId, Name, ExternalId, OfficeType, IsActive FROM Office
                      WHERE CompanyId = @companyId AND (@officeType IS NULL OR OfficeType = @officeType)
                        AND (@active IS NULL OR IsActive = @active)
                      ORDER BY Name",
                    new { companyId, officeType = (int?)officeType, active }).ToList();
            }
        }

        public OfficeDetail GetOfficeDetail(int officeId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.QuerySingleOrDefault<OfficeDetail>(
                    "SELECT " + DetailColumns + " FROM Office WHERE OfficeId = @officeId", new { officeId });
            }
        }

        public Office GetOfficeInfo(int officeId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // splitOn "Country": columns from c.Country onward fill the AddressDC, and the
                // earlier ones fill the Office. The office's Address column maps to Street1, and
                // the country is taken from the company. SingleOrDefault gives null for an unknown
                // office.
                return connection.Query<Office, AddressDC, Office>(
                    @"SELECT o.OfficeId AS Id, o.CompanyId, o.Name AS FacilityName, o.OfficeType AS Type, o.Logo AS FacilityLogo,
                             c.Country, o.Address AS Street1, o.City, o.State, o.PostalCode
                      FROM Office o JOIN Company c ON c.CompanyId = o.CompanyId WHERE o.OfficeId = @officeId",
                    (office, address) =>
                    {
                        office.OfficeAddress = address;
                        return office;
                    },
                    new { officeId }, splitOn: "Country").SingleOrDefault();
            }
        }

        public List<Office> GetAllOffices(string username)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A user sees only its own office, or every office of its company when it holds
                // role id 1. The ids are read in name order, and each then becomes a full Office
                // through GetOfficeInfo.
                return connection.Query<int>(
                    @"SELECT o.OfficeId FROM Office o JOIN Users u ON u.CompanyId = o.CompanyId WHERE u.UserName = @username
                        AND (o.OfficeId = u.OfficeId OR EXISTS (SELECT 1 FROM UserRole r WHERE r.UserId = u.UserId AND r.RoleId = 1))
                      ORDER BY o.Name", new { username }).ToList().Select(GetOfficeInfo).ToList();
            }
        }

        public int AddOffice(OfficeDetail officeDetail)
        {
            // The guid is assigned on the caller's object before the insert. The new id is only
            // returned, not written back into officeDetail.
            officeDetail.OfficeGuid = Guid.NewGuid();
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<int>(
                    @"INSERT INTO Office (CompanyId, OfficeGuid, Name, ExternalId, OfficeType, Address, City, State, PostalCode, Phone)
                      VALUES (@CompanyId, @OfficeGuid, @Name, @ExternalId, @OfficeType, @Address, @City, @State, @PostalCode, @Phone)
                      RETURNING OfficeId",
                    officeDetail);
            }
        }

        public void UpdateOffice(OfficeDetail officeDetail)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // CompanyId, OfficeGuid and IsActive are left unchanged.
                connection.Execute(
                    @"UPDATE Office SET Name = @Name, ExternalId = @ExternalId, OfficeType = @OfficeType, Address = @Address,
                             City = @City, State = @State, PostalCode = @PostalCode, Phone = @Phone
                      WHERE OfficeId = @OfficeId",
                    officeDetail);
            }
        }

        public void RemoveOffice(int officeId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Soft removal: only IsActive is cleared, so lookups by id, guid or name still
                // find the office.
                connection.Execute("UPDATE Office SET IsActive = 0 WHERE OfficeId = @officeId", new { officeId });
            }
        }

        public byte[] GetOfficeLogo(int officeId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<byte[]>("SELECT Logo FROM Office WHERE OfficeId = @officeId", new { officeId });
            }
        }

        public void SetOfficeLogo(int officeId, byte[] logo)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                connection.Execute("UPDATE Office SET Logo = @logo WHERE OfficeId = @officeId", new { officeId, logo });
            }
        }

        public int GetOfficeIdByPersonId(int personId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A person id is looked up as a user and as a patient. ExecuteScalar takes the
                // first row the union yields, and 0 comes back when neither table has the id.
                return connection.ExecuteScalar<int>("SELECT OfficeId FROM Users WHERE UserId = @personId UNION ALL SELECT OfficeId FROM Patient WHERE PatientId = @personId",
                    new { personId });
            }
        }

        public EncoreTimeZone GetTzOffsetByPatient(int patientID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // A missing patient gives an offset of 0.
                return new EncoreTimeZone { TimeZoneOffset = connection.ExecuteScalar<double>("SELECT TimeZoneOffset FROM Patient WHERE PatientId = @patientID", new { patientID }) };
            }
        }

        public int GetOfficeIdByName(int companyId, string officeName)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // COLLATE NOCASE makes the name match ignore ASCII case; returns 0 when no office
                // matches.
                return connection.ExecuteScalar<int>(
                    "SELECT OfficeId FROM Office WHERE CompanyId = @companyId AND Name = @officeName COLLATE NOCASE",
                    new { companyId, officeName });
            }
        }

        public int GetOfficeIdByExternalId(string externalId, OfficeTypes officeType, int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Matches on company, office type and external id, with the external id compared
                // without regard to ASCII case.
                return connection.ExecuteScalar<int>(
                    @"SELECT OfficeId FROM Office
                      WHERE CompanyId = @companyId AND OfficeType = @officeType AND ExternalId = @externalId COLLATE NOCASE",
                    new { companyId, officeType = (int)officeType, externalId });
            }
        }

        public Guid GetOfficeGuidByID(int officeId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<Guid>("SELECT OfficeGuid FROM Office WHERE OfficeId = @officeId", new { officeId });
            }
        }

        public int GetOfficeIDByGuid(Guid officeGuid)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<int>("SELECT OfficeId FROM Office WHERE OfficeGuid = @officeGuid", new { officeGuid });
            }
        }

        public OfficeTypes GetOfficeTypeByID(int officeId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The stored int is cast straight to the enum, so an unknown office gives the
                // enum's 0 value.
                return (OfficeTypes)connection.ExecuteScalar<int>("SELECT OfficeType FROM Office WHERE OfficeId = @officeId", new { officeId });
            }
        }

        public string GetCompanyNameById(int companyId)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.ExecuteScalar<string>("SELECT Name FROM Company WHERE CompanyId = @companyId", new { companyId });
            }
        }

        public List<OfficeSearchResult> GetOfficeSearchResultsOfSameType(int officeId, int companyId, bool registered,
            OfficeTypes officeType, int page, int pageSize, GridView view, out int results)
        {
            // Candidate offices share the given office's company, type and registration state,
            // must be active, and exclude the given office itself.
            const string where = @" FROM Office WHERE CompanyId = @companyId AND OfficeType = @officeType AND OfficeId <> @officeId
                                    AND IsRegistered = @registered AND IsActive = 1";
            // A null view, or a sort column outside _sortColumns, sorts by Name in ascending
            // order.
            string sortColumn = view != null && _sortColumns.Contains(view.SortColumn) ? view.SortColumn : "Name";
            string direction = view != null && view.SortDescending ? " DESC" : string.Empty;
            // Pages are 1-based: page 3 with pageSize 20 gives an offset of 40, so rows 41 to 60.
            var parameters = new { officeId, companyId, registered, officeType = (int)officeType, offset = (page - 1) * pageSize, pageSize };
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // The total uses the same condition without paging, so the caller can work out the
                // page count.
                results = connection.ExecuteScalar<int>("SELECT COUNT(*)" + where, parameters);
                // OfficeId breaks ties in the sort, so rows with equal sort values keep a fixed
                // order across pages.
                return connection.Query<OfficeSearchResult>(
                    "SELECT OfficeId, Name, ExternalId, OfficeType, City, State, PostalCode" + where +
                    " ORDER BY " + sortColumn + direction + ", OfficeId LIMIT @pageSize OFFSET @offset",
                    parameters).ToList();
            }
        }
    }
}
