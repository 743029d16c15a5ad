/*
 * Reads and writes supply replacement data in SQLite through Dapper, scoped to the company of the
 * identity SecurityFactory reports. Most members go through the Query and Execute helpers, which
 * open one connection per call. Query also binds @companyId and @userId from that identity, so its
 * SQL may use them without the caller passing them, while Execute binds only the values it is
 * given. SQL text is put together from fragments: PatientRows builds the patient-joined select
 * over a table aliased x, Between adds an optional date range on x, and Statistics counts rows by
 * period and status. Lists that expose provider or notification guids first add any missing
 * SRInsuranceProvider or SRNotification rows in the same command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface.SupplyReplacement;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Encore.DataContainers.SR;
using Encore.Security;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    /// <summary>
    /// Data access of supply replacement (resupply): the SR tables, with offices, insurance providers, patients,
    /// equipment lists and patient notifications read from their own tables. Insurance providers and notifications
    /// get their guids (SRInsuranceProvider, SRNotification) the first time resupply lists them.
    /// </summary>
    public class SupplyReplacementDataAccess : ISupplyReplacementDataAccess
    {
        #region Fields

        /// <summary>SQL of a new random guid in the text form guids are stored in.</summary>
        private const string NewGuid =
            "lower(printf('%s-%s-%s-%s-%s', hex(randomblob(4)), hex(randomblob(2)), hex(randomblob(2)), hex(randomblob(2)), hex(randomblob(6))))";

        private const string CompanyPatients = "SELECT PatientId FROM Patient WHERE CompanyId = @companyId";

        /// <summary>
        /// Read from SecurityFactory on every access; it may be null, and CompanyId and Query turn
        /// that into 0.
        /// </summary>
        private static EncoreIdentity Identity
        {
            get { return SecurityFactory.GetSecurityBaseInstance().CurrentIdentity; }
        }

        /// <summary>
        /// 0 when no identity is present, so company filters then match only rows whose CompanyId
        /// is 0.
        /// </summary>
        private static int CompanyId
        {
            get { return Identity != null ? Identity.CompanyId : 0; }
        }

        #endregion

        #region Helpers

        /// <summary>Rows of the query with the values and the signed-in user's @companyId and @userId.</summary>
        private static List<T> Query<T>(string sql, object values = null)
        {
            // Every query gets @companyId and @userId from the identity besides the caller's
            // values; methods that filter on a company given as an argument bind it under another
            // name, such as @company.
            DynamicParameters parameters = new DynamicParameters(values);
            parameters.Add("companyId", CompanyId);
            parameters.Add("userId", Identity != null ? Identity.UserId : 0);
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // ToList hands callers a List<T> whose rows were all read before the connection is
                // disposed.
                return connection.Query<T>(sql, parameters).ToList();
            }
        }

        /// <summary>Runs the statement (once for each item of a list of values); the rows changed.</summary>
        private static int Execute(string sql, object values)
        {
            // Unlike Query, this adds no @companyId or @userId, so a statement that uses them must
            // get them in values; given an enumerable of objects, Dapper runs the statement once
            // per item and returns the total of rows changed.
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                return connection.Execute(sql, values);
            }
        }

        /// <summary>SELECT of the SRPatient and more columns of rows x, with patient pa and person p, the user sees under the filter.</summary>
        private static string PatientRows(string columns, string tables, PatientSearchType filter = PatientSearchType.AllPatients)
        {
            // tables must alias its driving table as x with a PatientId column, because pa and p
            // are joined on x.PatientId; the WHERE begins with VisiblePatients(filter), so callers
            // append further conditions starting with AND, e.g. PatientRows(", x.Reason",
            // "SRPatient x") selects the id, guid and names plus Reason.
            return "SELECT pa.PatientId AS PatientID, pa.PatientGuid AS PatientGUID, p.FirstName, p.LastName" + columns + " FROM " + tables +
                " JOIN Patient pa ON pa.PatientId = x.PatientId JOIN Person p ON p.PersonId = pa.PatientId WHERE " + PatientDataAccess.VisiblePatients(filter);
        }

        /// <summary>The condition that x's date is from @startDate through the day of @endDate (each when not null).</summary>
        private static string Between(string column)
        {
            // The SQL that uses this must bind @startDate and @endDate, even as null; the upper
            // test is x < the day after @endDate, so with an end date D every time on D itself is
            // still included.
            return " AND (@startDate IS NULL OR x." + column + " >= @startDate) AND (@endDate IS NULL OR x." + column + " < date(@endDate, '+1 day'))";
        }

        /// <summary>The guids as stored, in text (the guid handler misses the items of lists).</summary>
        private static IEnumerable<string> Texts(List<Guid> guids)
        {
            // Guid.ToString writes the lower-case hyphenated form, the same layout NewGuid
            // produces in SQL, so text comparisons match the stored values.
            return guids.Select(g => g.ToString());
        }

        /// <summary>The time lists are made as of: now, or the start of today when not real time.</summary>
        private static DateTime AsOf(bool isRealTime)
        {
            // Outside real time every call on the same UTC day compares against the same moment,
            // midnight UTC of that day.
            return isRealTime ? DateTime.UtcNow : DateTime.UtcNow.Date;
        }

        /// <summary>The first day of the month the months before this one.</summary>
        private static DateTime MonthsBack(int numberOfMonths)
        {
            // Subtracting Day - 1 days gives the first of this month, and adding 1 - n months
            // steps back: n = 1 gives the first of this month, and n = 3 the first of the month
            // two months earlier, so three calendar months, the current one included, are covered.
            return DateTime.UtcNow.Date.AddDays(1 - DateTime.UtcNow.Day).AddMonths(1 - numberOfMonths);
        }

        /// <summary>The rows of table x from the dates on, counted by period and status.</summary>
        private static List<T> Statistics<T>(string period, string table, string dateColumn, DateTime startDate, DateTime? endDate)
        {
            // period is an SQL expression with an alias that names a property of T, and GROUP BY
            // 1, 2 groups by it and by Status by position; only the current company's patients
            // count, and a null endDate leaves the range open at the end.
            return Query<T>("SELECT " + period + ", x.Status, COUNT(*) AS Count FROM " + table + " x JOIN Patient pa ON pa.PatientId = x.PatientId" +
                " WHERE pa.CompanyId = @companyId" + Between(dateColumn) + " GROUP BY 1, 2 ORDER BY 1, 2", new { startDate, endDate });
        }

        #endregion

        #region Access checks

        public int GetUserPatientAccessCount(List<int> patientIDs)
        {
            // COUNT(*) counts matching Patient rows, so a repeated id counts once, and the result
            // equals the number of distinct ids only when every one of them belongs to the current
            // company.
            return Query<int>("SELECT COUNT(*) FROM Patient WHERE PatientId IN @patientIDs AND CompanyId = @companyId", new { patientIDs }).Single();
        }

        public int GetUserPatientAccessCount(List<Guid> patientGUIDs)
        {
            // The same count by patient guid, with the guids passed as text so that they match the
            // stored form.
            return Query<int>("SELECT COUNT(*) FROM Patient WHERE PatientGuid IN @patientGUIDs AND CompanyId = @companyId", new { patientGUIDs = Texts(patientGUIDs) }).Single();
        }

        public int GetInsuranceProvidersInCompanyCount(List<Guid> insuranceProviderGUIDs)
        {
            // A provider is counted only once it has an SRInsuranceProvider row, which
            // InsuranceProviders adds when it lists the company's providers; company membership is
            // read from InsuranceProvider.
            return Query<int>("SELECT COUNT(*) FROM SRInsuranceProvider JOIN InsuranceProvider USING (ProviderId) WHERE ProviderGuid IN @insuranceProviderGUIDs AND CompanyId = @companyId",
                new { insuranceProviderGUIDs = Texts(insuranceProviderGUIDs) }).Single();
        }

        public int GetOfficesInCompanyCount(List<Guid> officeGUIDs)
        {
            // An office is in the company when its Office row carries the current CompanyId; each
            // office row is counted once.
            return Query<int>("SELECT COUNT(*) FROM Office WHERE OfficeGuid IN @officeGUIDs AND CompanyId = @companyId", new { officeGUIDs = Texts(officeGUIDs) }).Single();
        }

        #endregion

        #region Settings

        public SRCompany GetSupplyReplacementCompanySettings(int companyId)
        {
            // The given company is bound as @company so it stays apart from the @companyId that
            // Query adds; with no settings row the result is null.
            return Query<SRCompany>("SELECT CompanyId AS CompanyID, ClientID, Environment, SystemSREnabled, OutreachAccountId FROM SRCompany WHERE CompanyId = @company",
                new { company = companyId }).SingleOrDefault();
        }

        public void UpdateCompanyExtInfo(SRCompany company)
        {
            // Upsert on CompanyId that sets only ClientID and Environment and keeps
            // SystemSREnabled and OutreachAccountId; the row written is that of the signed-in
            // company, not company.CompanyID.
            Execute("INSERT INTO SRCompany (CompanyId, ClientID, Environment) VALUES (@companyId, @ClientID, @Environment)" +
                " ON CONFLICT (CompanyId) DO UPDATE SET ClientID = excluded.ClientID, Environment = excluded.Environment",
                new { companyId = CompanyId, company.ClientID, company.Environment });
        }

        public void EnableCompanyForSR(SRCompany company)
        {
            // The matching upsert for the enablement fields, keyed by the object's own CompanyID;
            // Dapper binds the statement's parameters from the object's properties, and ClientID
            // and Environment are not set by this statement.
            Execute("INSERT INTO SRCompany (CompanyId, SystemSREnabled, OutreachAccountId) VALUES (@CompanyID, @SystemSREnabled, @OutreachAccountId)" +
                " ON CONFLICT (CompanyId) DO UPDATE SET SystemSREnabled = excluded.SystemSREnabled, OutreachAccountId = excluded.OutreachAccountId", company);
        }

        public IEnumerable<SROutreachEngineAccount> GetSROutreachEngineAccounts()
        {
            return Query<SROutreachEngineAccount>("SELECT AccountId, Name FROM SROutreachEngineAccount ORDER BY Name");
        }

        public List<SROffice> GetSupplyReplacementOffices()
        {
            // The LEFT JOIN keeps active offices that have no SROffice row, and their ContactPhone
            // comes back null.
            return Query<SROffice>("SELECT o.OfficeGuid AS OfficeGUID, o.Name, s.ContactPhone FROM Office o LEFT JOIN SROffice s USING (OfficeId) WHERE o.CompanyId = @companyId AND o.IsActive = 1 ORDER BY o.Name");
        }

        public void ModifyOfficesExtInfo(List<SROffice> offices)
        {
            // One statement per office: the SELECT finds the OfficeId only within the current
            // company, so a guid of another company inserts nothing, and INSERT OR REPLACE swaps
            // out a row that conflicts with the new one.
            Execute("INSERT OR REPLACE INTO SROffice (OfficeId, ContactPhone) SELECT OfficeId, @ContactPhone FROM Office WHERE OfficeGuid = @OfficeGUID AND CompanyId = @companyId",
                offices.Select(o => new { o.OfficeGUID, o.ContactPhone, companyId = CompanyId }).ToList());
        }

        public List<SRInsuranceProvider> GetSupplyReplacementInsuranceProviders()
        {
            return InsuranceProviders(CompanyId, true);
        }

        public List<SRInsuranceProvider> GetSupplyReplacementInsuranceProviders(int companyId)
        {
            return InsuranceProviders(companyId, true);
        }

        public List<SRInsuranceProvider> GetSupplyReplacementInsuranceProvidersWithOutSettings()
        {
            return InsuranceProviders(CompanyId, false);
        }

        private static List<SRInsuranceProvider> InsuranceProviders(int company, bool withSettings)
        {
            // Two statements in one command: the first gives each of the company's providers an
            // SRInsuranceProvider row with a new guid, with OR IGNORE skipping rows that would
            // break a table constraint, and the second lists the rows; deleted providers get a row
            // too but are not listed, and without settings ReplacementMonths is not selected.
            return Query<SRInsuranceProvider>(
                "INSERT OR IGNORE INTO SRInsuranceProvider (ProviderId, ProviderGuid) SELECT ProviderId, " + NewGuid + " FROM InsuranceProvider WHERE CompanyId = @company; " +
                "SELECT s.ProviderGuid AS InsuranceProviderGUID, i.Name" + (withSettings ? ", s.ReplacementMonths" : "") +
                " FROM InsuranceProvider i JOIN SRInsuranceProvider s USING (ProviderId) WHERE i.CompanyId = @company AND i.IsDeleted = 0 ORDER BY i.Name",
                new { company });
        }

        public void ModifyInsuranceProvidersExtInfo(List<SRInsuranceProvider> insuranceProviders)
        {
            // The subquery keeps updates to the current company's providers, so a guid of another
            // company changes nothing; Execute runs once per provider.
            Execute("UPDATE SRInsuranceProvider SET ReplacementMonths = @ReplacementMonths WHERE ProviderGuid = @InsuranceProviderGUID" +
                " AND ProviderId IN (SELECT ProviderId FROM InsuranceProvider WHERE CompanyId = @companyId)",
                insuranceProviders.Select(p => new { p.InsuranceProviderGUID, p.ReplacementMonths, companyId = CompanyId }).ToList());
        }

        /// <summary>The company's active items of the equipment list, each marked when supply replacement offers it.</summary>
        public List<SREquipment> GetEquipmentList(int companyId, EquipmentType equipmentType)
        {
            // IsEnabled is true exactly where an SREquipment row exists for the company and item;
            // SQLite returns 0 or 1, which Dapper maps to the bool.
            return Query<SREquipment>(
                @"SELECT l.ListItemId AS EquipmentID, l.Name AS Description, e.ListItemId IS NOT NULL AS IsEnabled
                  FROM ListItem l LEFT JOIN SREquipment e ON e.CompanyId = l.CompanyId AND e.ListItemId = l.ListItemId
                  WHERE l.CompanyId = @company AND l.ListType = @equipmentType AND l.IsActive = 1 AND l.IsDeleted = 0 ORDER BY l.Name",
                new { company = companyId, equipmentType = (int)equipmentType });
        }

        public void UpdateEquipments(int companyId, List<SREquipment> equipments)
        {
            // Items are checked and written one at a time with no transaction, so an item that is
            // not on the company's lists throws after the earlier items are already saved.
            foreach (SREquipment equipment in equipments)
            {
                var item = new { company = companyId, equipment.EquipmentID, equipment.IsEnabled };
                if (Query<bool>("SELECT EXISTS (SELECT 1 FROM ListItem WHERE ListItemId = @EquipmentID AND CompanyId = @company)", item).Single() == false)
                {
                    throw new ArgumentException("Item " + equipment.EquipmentID + " is not on the lists of company " + companyId + ".", "equipments");
                }
                // Deleting first and inserting only WHERE @IsEnabled switches membership: enabled
                // leaves exactly one row, disabled leaves none, and repeating a call gives the
                // same result.
                Execute(@"DELETE FROM SREquipment WHERE CompanyId = @company AND ListItemId = @EquipmentID;
                          INSERT INTO SREquipment (CompanyId, ListItemId) SELECT @company, @EquipmentID WHERE @IsEnabled;", item);
            }
        }

        #endregion

        #region Patients

        public List<SRPatientNeedInfo> GetPatientsAwaitingInfoEntry(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numRowsToGet)
        {
            // Selects patients with no SRPatient row, or eligible ones whose EligibleUntil falls
            // before the as-of time; AND binds tighter than OR, which gives that grouping, and the
            // list is ordered by name and capped at numRowsToGet.
            return PatientsNeedingInfo(patientFilter, srPatientSearchType, "(s.PatientId IS NULL OR s.IsEligible = 1 AND s.EligibleUntil < @asOf) ORDER BY p.LastName, p.FirstName LIMIT @numRowsToGet",
                new { asOf = AsOf(isRealTime), numRowsToGet });
        }

        public List<SRPatientNeedInfo> GetPatientsExpectedInFuture(PatientSearchType patientFilter, SRPatientSearchType srPatientSearchType, bool isRealTime, int numMonths)
        {
            DateTime asOf = AsOf(isRealTime);
            // Eligible patients whose eligibility ends in the window from the as-of time up to
            // numMonths later, soonest first; e.g. numMonths 2 covers asOf up to, but not
            // including, asOf plus two months.
            return PatientsNeedingInfo(patientFilter, srPatientSearchType, "s.IsEligible = 1 AND s.EligibleUntil >= @asOf AND s.EligibleUntil < @until ORDER BY s.EligibleUntil",
                new { asOf, until = asOf.AddMonths(numMonths) });
        }

        private static List<SRPatientNeedInfo> PatientsNeedingInfo(PatientSearchType filter, SRPatientSearchType kind, string condition, object values)
        {
            // Patient x drives the query, so patients without an SRPatient row appear with a null
            // EligibleUntil; NewPatients keeps only those with no row, RenewalPatients only those
            // with one, and other kinds add nothing; condition comes last, so it may end with
            // ORDER BY and LIMIT.
            return Query<SRPatientNeedInfo>(PatientRows(", s.EligibleUntil", "Patient x LEFT JOIN SRPatient s ON s.PatientId = x.PatientId", filter) + " AND pa.IsActive = 1" +
                (kind == SRPatientSearchType.NewPatients ? " AND s.PatientId IS NULL" : kind == SRPatientSearchType.RenewalPatients ? " AND s.PatientId IS NOT NULL" : "") +
                " AND " + condition, values);
        }

        public void UpdatePatientEligibility(List<SREligibilityInfo> eligibilityInfoList)
        {
            // One statement per entry; OR REPLACE removes any row the new one conflicts with
            // before inserting, and each entry's PatientID is written as given.
            Execute("INSERT OR REPLACE INTO SRPatient (PatientId, IsEligible, EligibleUntil, Reason) VALUES (@PatientID, @IsEligible, @EligibleUntil, @Reason)", eligibilityInfoList);
        }

        public List<SRIneligiblePatient> GetIneligiblePatients(PatientSearchType patientFilter)
        {
            // Only patients whose SRPatient row is marked not eligible, each with the Reason
            // stored for it.
            return Query<SRIneligiblePatient>(PatientRows(", x.Reason", "SRPatient x", patientFilter) + " AND x.IsEligible = 0 ORDER BY p.LastName, p.FirstName");
        }

        public List<SRPatient> GetPatientIDsUsingGuids(List<Guid> patientGUIDs)
        {
            // Guids that match no patient visible under AllPatients are missing from the result,
            // so it may be shorter than the list.
            return Query<SRPatient>(PatientRows("", "Patient x") + " AND pa.PatientGuid IN @patientGUIDs", new { patientGUIDs = Texts(patientGUIDs) });
        }

        #endregion

        #region Outreach

        public List<SRPatientOutreach> GetPatientOutreachByCompany(bool activeOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths)
        {
            // numMonths counts back from the as-of time whatever its sign, because of Math.Abs;
            // null means no start bound, and there is never an end bound.
            return Outreach<SRPatientOutreach>("", activeOnly, patientFilter,
                numMonths.HasValue ? AsOf(isRealTime).AddMonths(-Math.Abs(numMonths.Value)) : (DateTime?)null, null);
        }

        public List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter, DateTime startDate, DateTime endDate)
        {
            return Outreach<SRPatientOutreachWithDetails>(", x.Notes, x.UpdatedBy", activeOnly, patientFilter, startDate, endDate);
        }

        public List<SRPatientOutreachWithDetails> GetPatientOutreachDetailsByCompany(bool activeOnly, PatientSearchType patientFilter)
        {
            return Outreach<SRPatientOutreachWithDetails>(", x.Notes, x.UpdatedBy", activeOnly, patientFilter, null, null);
        }

        private static List<T> Outreach<T>(string columns, bool activeOnly, PatientSearchType filter, DateTime? startDate, DateTime? endDate)
        {
            // activeOnly keeps rows with Status 0 or 2; rows are newest first, with the higher
            // OutreachId first among rows of the same date.
            return Query<T>(PatientRows(", x.OutreachGuid AS PatientOutreachGUID, x.Status, x.OutreachDate" + columns, "SROutreach x", filter) +
                (activeOnly ? " AND x.Status IN (0, 2)" : "") + Between("OutreachDate") + " ORDER BY x.OutreachDate DESC, x.OutreachId DESC", new { startDate, endDate });
        }

        public void UpdateOutreachInformation(List<SROutreach> outreachesList)
        {
            // Items without a guid get a new one here, written into the caller's objects, so after
            // the call each item carries the guid its row is stored under.
            foreach (SROutreach outreach in outreachesList.Where(o => o.PatientOutreachGUID == Guid.Empty))
            {
                outreach.PatientOutreachGUID = Guid.NewGuid();
            }
            // Upsert by guid: a new guid inserts, and a known one updates only when the stored row
            // has the same PatientId, so an item that names another patient leaves the row as it
            // was; UpdatedBy is the identity's Name, and the survey columns are null without a
            // MedicareSurvey.
            Execute(@"INSERT INTO SROutreach (OutreachGuid, PatientId, Status, OutreachDate, Notes, UpdatedBy, StillUsingTherapy, SuppliesNearlyExhausted)
                      VALUES (@PatientOutreachGUID, @PatientID, @Status, @OutreachDate, @Notes, @userName, @stillUsing, @exhausted)
                      ON CONFLICT (OutreachGuid) DO UPDATE SET Status = excluded.Status, OutreachDate = excluded.OutreachDate, Notes = excluded.Notes,
                          UpdatedBy = excluded.UpdatedBy, StillUsingTherapy = excluded.StillUsingTherapy, SuppliesNearlyExhausted = excluded.SuppliesNearlyExhausted
                      WHERE PatientId = excluded.PatientId",
                outreachesList.Select(o => new
                {
                    o.PatientOutreachGUID, o.PatientID, o.Status, o.OutreachDate, o.Notes, userName = Identity.Name,
                    stillUsing = o.MedicareSurvey != null ? o.MedicareSurvey.StillUsingTherapy : (bool?)null,
                    exhausted = o.MedicareSurvey != null ? o.MedicareSurvey.SuppliesNearlyExhausted : (bool?)null
                }).ToList());
        }

        public SRMedicareSurveyResponse GetMedicareSurveyByPatientOutreachGUID(Guid patientOutreachGUID)
        {
            // Null unless the outreach has survey answers and belongs to one of the current
            // company's patients.
            return Query<SRMedicareSurveyResponse>("SELECT x.StillUsingTherapy, x.SuppliesNearlyExhausted FROM SROutreach x WHERE x.OutreachGuid = @patientOutreachGUID" +
                " AND x.StillUsingTherapy IS NOT NULL AND x.PatientId IN (" + CompanyPatients + ")", new { patientOutreachGUID }).SingleOrDefault();
        }

        public List<SRMonthlyOutreachStatistic> GetPatientOutreachStatsByCompanyID(int numberOfMonths)
        {
            // Each month is keyed by its first day as text; rows count from
            // MonthsBack(numberOfMonths) with no end bound.
            return Statistics<SRMonthlyOutreachStatistic>("strftime('%Y-%m-01', x.OutreachDate) AS Month", "SROutreach", "OutreachDate", MonthsBack(numberOfMonths), null);
        }

        public List<SRWeeklyOutreachStatistics> GetWeeklyOutreachStatistics(DateTime startDate, DateTime endDate)
        {
            // 'weekday 0' moves forward to the next Sunday, or stays on a Sunday, and going back
            // six days lands on that week's Monday, so each outreach is counted under the Monday
            // of its week.
            return Statistics<SRWeeklyOutreachStatistics>("date(x.OutreachDate, 'weekday 0', '-6 days') AS WeekStart", "SROutreach", "OutreachDate", startDate, endDate);
        }

        #endregion

        #region Orders

        public List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, DateTime? startDate, DateTime? endDate)
        {
            // newAndPendingOnly keeps rows with Status 0 or 1; either date may be null to leave
            // that end of the range open, and orders are listed newest first.
            return Query<SROrder>(PatientRows(", x.OrderId AS OrderID, x.Status, x.OrderDate, x.Items", "SROrder x", patientFilter) +
                (newAndPendingOnly ? " AND x.Status IN (0, 1)" : "") + Between("OrderDate") + " ORDER BY x.OrderDate DESC, x.OrderId DESC", new { startDate, endDate });
        }

        public List<SROrder> GetOrdersByCompanyID(bool newAndPendingOnly, PatientSearchType patientFilter, bool isRealTime, int? numMonths)
        {
            // Turns a month count into a start date the same way the outreach list does, with no
            // end date.
            return GetOrdersByCompanyID(newAndPendingOnly, patientFilter, numMonths.HasValue ? AsOf(isRealTime).AddMonths(-Math.Abs(numMonths.Value)) : (DateTime?)null, null);
        }

        public void UpdateOrderInformation(List<SROrderInfo> orders)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                foreach (SROrderInfo order in orders)
                {
                    // NULLIF turns an OrderID of 0 into NULL so SQLite picks the key, and a known
                    // id updates the row only for the same patient; the SELECT resolves
                    // PatientGUID within the current company, and when nothing is inserted or
                    // updated RETURNING yields no row, so OrderID becomes 0.
                    order.OrderID = connection.ExecuteScalar<int>(
                        @"INSERT INTO SROrder (OrderId, PatientId, Status, OrderDate, Items)
                          SELECT NULLIF(@OrderID, 0), PatientId, @Status, @OrderDate, @Items FROM Patient WHERE PatientGuid = @PatientGUID AND CompanyId = @companyId
                          ON CONFLICT (OrderId) DO UPDATE SET Status = excluded.Status, OrderDate = excluded.OrderDate, Items = excluded.Items
                          WHERE PatientId = excluded.PatientId RETURNING OrderId",
                        new { order.OrderID, order.PatientGUID, order.Status, order.OrderDate, order.Items, companyId = CompanyId });
                    // A notification is added for each order found in SROrder, new or updated, and
                    // an OrderID of 0 matches nothing; its message holds the order id and the text
                    // of order.Status, and this insert commits separately from the order write.
                    connection.Execute(
                        "INSERT INTO PatientNotification (PatientId, Category, Message, Created) SELECT PatientId, @category, @message, datetime('now') FROM SROrder WHERE OrderId = @OrderID",
                        new { category = (int)NotificationCategory.Resupply, message = "Resupply order " + order.OrderID + ": " + order.Status, order.OrderID });
                }
            }
        }

        public List<SRMonthlyOrderStatistics> GetOrderStatisticsByCompanyID(int numberOfMonths)
        {
            return Statistics<SRMonthlyOrderStatistics>("strftime('%Y-%m-01', x.OrderDate) AS Month", "SROrder", "OrderDate", MonthsBack(numberOfMonths), null);
        }

        #endregion

        #region Notifications

        public List<SRNotification> GetSupplyReplacementClinicalNotifications(int numMonths)
        {
            // Compliance and therapy notifications come back together in one list.
            return Notifications(new[] { (int)NotificationCategory.Compliance, (int)NotificationCategory.Therapy }, numMonths);
        }

        public List<SRNotification> GetSupplyReplacementOrderNotifications(int numMonths)
        {
            return Notifications(new[] { (int)NotificationCategory.Resupply }, numMonths);
        }

        private static List<SRNotification> Notifications(int[] categories, int numMonths)
        {
            // First gives every notification of the company's patients in these categories its
            // SRNotification guid, then lists those not deleted and created on or after UtcNow
            // minus numMonths, newest first; e.g. numMonths 3 reaches back three months from this
            // moment.
            return Query<SRNotification>(
                "INSERT OR IGNORE INTO SRNotification (NotificationId, NotificationGuid) SELECT NotificationId, " + NewGuid +
                " FROM PatientNotification WHERE Category IN @categories AND PatientId IN (" + CompanyPatients + "); " +
                PatientRows(", g.NotificationGuid AS NotificationGUID, x.Message", "PatientNotification x JOIN SRNotification g ON g.NotificationId = x.NotificationId") +
                " AND x.Deleted = 0 AND x.Category IN @categories AND x.Created >= @since" +
                " ORDER BY x.Created DESC, x.NotificationId DESC", new { categories, since = DateTime.UtcNow.AddMonths(-numMonths) });
        }

        public void DeleteNotification(Guid notificationGUID)
        {
            // The guid is resolved to its notification, and the flag is set only when that
            // notification's patient is in the current company, so an unknown guid changes
            // nothing.
            Execute("UPDATE PatientNotification SET Deleted = 1 WHERE NotificationId = (SELECT NotificationId FROM SRNotification WHERE NotificationGuid = @notificationGUID)" +
                " AND PatientId IN (" + CompanyPatients + ")", new { notificationGUID, companyId = CompanyId });
        }

        #endregion

        #region Queue

        public bool AddUpdateQueueMaskPrescription(SRPatientMaskPrescription prescription, int orderID, string username, int queueID)
        {
            // queueID 0 inserts a row whose key SQLite picks, and any other value updates that row
            // if its current patient is in the company; the patient is found by guid or by
            // FacilityPatientID with LIMIT 1, and RETURNING yields no row when no patient matches
            // or the update is refused, so QueueID becomes 0.
            prescription.QueueID = Query<int>(
                @"INSERT INTO SRQueue (QueueId, OrderId, PatientId, EquipmentId, EquipmentGuid, EquipmentDesc, PrescriptionDate, UserName)
                  SELECT NULLIF(@queueID, 0), @orderID, PatientId, @EquipmentID, @EquipmentGUID, @EquipmentDesc, @PrescriptionDate, @username FROM Patient
                  WHERE CompanyId = @companyId AND (PatientGuid = @PatientID OR FacilityPatientID = @PatientUUID) LIMIT 1
                  ON CONFLICT (QueueId) DO UPDATE SET OrderId = excluded.OrderId, PatientId = excluded.PatientId, EquipmentId = excluded.EquipmentId,
                      EquipmentGuid = excluded.EquipmentGuid, EquipmentDesc = excluded.EquipmentDesc, PrescriptionDate = excluded.PrescriptionDate,
                      UserName = excluded.UserName
                  WHERE SRQueue.PatientId IN (" + CompanyPatients + ") RETURNING QueueId",
                new
                {
                    queueID, orderID, prescription.PatientID, prescription.PatientUUID, prescription.EquipmentID, prescription.EquipmentGUID,
                    prescription.EquipmentDesc, prescription.PrescriptionDate, username
                }).SingleOrDefault();
            // True only when a row was written; in every other case QueueID was set to 0 above.
            return prescription.QueueID != 0;
        }

        public List<SRPatientMaskPrescription> GetQueueItems(int companyID, int orderID)
        {
            // A companyID of 0 falls back to the current company, and an orderID of 0 lists the
            // queue items of every order.
            return Query<SRPatientMaskPrescription>(
                @"SELECT x.QueueId AS QueueID, pa.PatientGuid AS PatientID, pa.FacilityPatientID AS PatientUUID, x.EquipmentId AS EquipmentID,
                         x.EquipmentGuid AS EquipmentGUID, x.EquipmentDesc, x.PrescriptionDate
                  FROM SRQueue x JOIN Patient pa ON pa.PatientId = x.PatientId WHERE pa.CompanyId = @company AND (@orderID = 0 OR x.OrderId = @orderID) ORDER BY x.QueueId",
                new { company = companyID != 0 ? companyID : CompanyId, orderID });
        }

        public bool DeleteQueueMask(int queueID)
        {
            // True when a row was removed; the id of another company's queue item matches nothing.
            return Execute("DELETE FROM SRQueue WHERE QueueId = @queueID AND PatientId IN (" + CompanyPatients + ")", new { queueID, companyId = CompanyId }) > 0;
        }

        #endregion
    }
}
