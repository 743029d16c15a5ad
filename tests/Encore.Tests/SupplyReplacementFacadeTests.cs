/*
 * Exercises the supply replacement facade against the shared database fixture. Each test signs in
 * as the admin of a new company, seeds patients, eligibility, outreach, orders, prescriptions or
 * raw rows, then reads them back through the facade to check filtering, limits, ordering and
 * counts. Several tests then sign in as the admin of a second company and check that the first
 * company's data can't be seen or changed. The last test signs in as the support user and expects
 * every call to throw SecurityException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.Facades;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.SR;
using Encore.Exception;
using Xunit;
using static Encore.BL.Facades.SupplyReplacementFacade;
using static Encore.DataContainers.SR.SRPatientSearchType;
using static Encore.Tests.DatabaseFixture;

namespace Encore.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, which these tests
    /// need because they all use the signed-in identity held statically by SecurityFacade.
    /// </summary>
    [Collection("Database")]
    public class SupplyReplacementFacadeTests
    {
        /// <summary>
        /// PatientSearchType.AllPatients under a short name; it is a different value from the
        /// SRPatientSearchType.AllPatients brought in by the using static, which tests pass as the
        /// second argument.
        /// </summary>
        private const PatientSearchType All = PatientSearchType.AllPatients;

        /// <summary>
        /// Read again on every access, so values can differ slightly within one test; the tests
        /// only use whole-day and whole-month offsets from it.
        /// </summary>
        private static DateTime Now => DateTime.UtcNow;

        /// <summary>
        /// Sorting makes the comparisons independent of the order the facade returns patients in,
        /// so expected arrays are written in ascending ID order.
        /// </summary>
        private static int[] Ids(IEnumerable<SRPatient> patients) => patients.Select(p => p.PatientID).OrderBy(id => id).ToArray();

        /// <summary>
        /// An id of 0 saves a new order and a real OrderID updates that order, as the status change
        /// to Shipped does later. The return value is read from the object after the save, so this
        /// relies on UpdateOrderInformation writing the new ID back into it.
        /// </summary>
        private static int Order(Patient patient, DateTime date, SROrderStatus status = SROrderStatus.New, int id = 0)
        {
            var order = new SROrderInfo { OrderID = id, PatientGUID = patient.PatientGuid, Status = status, OrderDate = date, Items = "Mask" };
            UpdateOrderInformation(new List<SROrderInfo> { order });
            return order.OrderID;
        }

        [Fact]
        public void CompanyOfficeInsuranceAndEquipmentSettingsAreStored()
        {
            // The returned company ID is kept to check the settings and to scope the raw SQL
            // inserts below.
            int companyId = SignInAsAdminOfNewCompany();
            UpdateCompanyExtInfo(new SRCompany { ClientID = "C-7", Environment = "Test" });
            SRCompany company = GetCompanySettings();
            Assert.Equal((companyId, "C-7", "Test"), (company.CompanyID, company.ClientID, company.Environment));
            // A new company is expected to have exactly one office.
            SROffice office = GetOffices().Single();
            office.ContactPhone = "555-0100";
            ModifyOfficesExtInfo(new List<SROffice> { office });
            Assert.Equal("555-0100", GetOffices().Single().ContactPhone);

            // Two list rows with different list types are inserted so that the mask equipment list
            // can be shown to return only one of them.
            Sql<int>("INSERT INTO InsuranceProvider (CompanyId, Name) VALUES (@companyId, 'Medicare'); INSERT INTO ListItem (CompanyId, ListType, Name) VALUES " +
                "(@companyId, 7, 'Nasal mask'), (@companyId, 5, 'Humidifier')", new { companyId });
            SRInsuranceProvider medicare = GetInsuranceProviders().Single();
            medicare.ReplacementMonths = 3;
            ModifyInsuranceProvidersExtInfo(new List<SRInsuranceProvider> { medicare });
            Assert.Equal(3, GetInsuranceProviders(companyId).Single().ReplacementMonths);
            // Although ReplacementMonths was set to 3, the plain provider list is expected to show
            // null for the same provider, so only GetInsuranceProviders returns that value.
            Assert.Null(GetInsuranceProvidersList().Single(p => p.InsuranceProviderGUID == medicare.InsuranceProviderGUID).ReplacementMonths);
            Assert.Equal("Nasal mask", GetEquipmentList(EquipmentType.Mask).Single().Description);

            // The office object still belongs to the first company, so the second company's admin
            // must be refused when saving it.
            SignInAsAdminOfNewCompany();
            Assert.Throws<SecurityException>(() => ModifyOfficesExtInfo(new List<SROffice> { office }));
        }

        [Fact]
        public void EligibilityDecidesWhoAwaitsInfoWhoIsExpectedAndWhoIsIneligible()
        {
            SignInAsAdminOfNewCompany();
            // fresh gets no eligibility record, due has eligibility that ended yesterday, later is
            // eligible for two more months, and ineligible has only a reason, leaving IsEligible
            // at its default.
            Patient fresh = AddPatient(), due = AddPatient(), later = AddPatient(), ineligible = AddPatient();
            UpdatePatientEligibility(new List<SREligibilityInfo>
            {
                new SREligibilityInfo { PatientID = due.PatientID, IsEligible = true, EligibleUntil = Now.AddDays(-1) },
                new SREligibilityInfo { PatientID = later.PatientID, IsEligible = true, EligibleUntil = Now.AddMonths(2) },
                new SREligibilityInfo { PatientID = ineligible.PatientID, Reason = "No coverage" }
            });
            // Patients with no record and with expired eligibility are both awaiting entry; later
            // and ineligible are not.
            Assert.Equal(new[] { fresh.PatientID, due.PatientID }, Ids(GetPatientsAwaitingInfoEntry(All, AllPatients, true, 10)));
            // Narrowing to renewal patients leaves only due, the one whose earlier eligibility has
            // run out.
            Assert.Equal(new[] { due.PatientID }, Ids(GetPatientsAwaitingInfoEntry(All, RenewalPatients, false, 10)));
            // The last argument caps the result: with 1, only one of the two waiting patients
            // comes back.
            Assert.Single(GetPatientsAwaitingInfoEntry(All, AllPatients, true, 1));
            // The last argument acts as a window here: 3 reaches later's date two months ahead,
            // while 1 does not.
            Assert.Equal(new[] { later.PatientID }, Ids(GetPatientsExpectedInFuture(All, AllPatients, true, 3)));
            Assert.Empty(GetPatientsExpectedInFuture(All, AllPatients, true, 1));
            SRIneligiblePatient refused = GetIneligiblePatients(All).Single();
            Assert.Equal((ineligible.PatientGuid, "No coverage"), (refused.PatientGUID, refused.Reason));
            Assert.Equal(new[] { fresh.PatientID }, Ids(GetPatientIDsUsingGuids(new List<Guid> { fresh.PatientGuid })));

            SignInAsAdminOfNewCompany();
            // The other company gets no IDs for the first company's patient GUID and is refused
            // when ordering for that patient.
            Assert.Empty(GetPatientIDsUsingGuids(new List<Guid> { fresh.PatientGuid }));
            Assert.Throws<SecurityException>(() => Order(fresh, Now));
        }

        [Fact]
        public void OutreachIsRecordedListedSurveyedAndCounted()
        {
            SignInAsAdminOfNewCompany();
            int patientId = AddPatient().PatientID;
            var pending = new SROutreach { PatientID = patientId, OutreachDate = Now.AddDays(-1) };
            // Dated 40 days ago with a survey, so it can be found alone by a date range and its
            // survey read back by GUID.
            var ordered = new SROutreach { PatientID = patientId, Status = SROutreachStatus.OrderPlaced, OutreachDate = Now.AddDays(-40),
                MedicareSurvey = new SRMedicareSurveyResponse { StillUsingTherapy = true, SuppliesNearlyExhausted = true } };
            UpdateOutreachInformation(new List<SROutreach> { pending, ordered });
            // The first save fills in each PatientOutreachGUID; pending, dated one day ago, is
            // expected before ordered, dated 40 days ago. A null limit returns both, while 1
            // returns one.
            Assert.Equal(new[] { pending.PatientOutreachGUID, ordered.PatientOutreachGUID }, GetPatientOutreachByCompany(false, All, true, null).Select(o => o.PatientOutreachGUID));
            Assert.Single(GetPatientOutreachByCompany(false, All, true, 1));

            pending.Status = SROutreachStatus.Deferred;
            pending.Notes = "Call later";
            // The same object is saved again, so its stored GUID makes this an update and not a
            // second row.
            UpdateOutreachInformation(new List<SROutreach> { pending });
            SRPatientOutreachWithDetails details = GetPatientOutreachDetailsByCompany(true, All).Single();
            // UpdatedBy is expected to be the name of the signed-in identity.
            Assert.Equal((SROutreachStatus.Deferred, "Call later", SecurityFacade.CurrentIdentity.Name), (details.Status, details.Notes, details.UpdatedBy));
            // Only ordered, at 40 days ago, falls between 50 and 30 days ago.
            Assert.Equal(ordered.PatientOutreachGUID, GetPatientOutreachDetailsByCompany(false, All, Now.AddDays(-50), Now.AddDays(-30)).Single().PatientOutreachGUID);
            Assert.True(GetMedicareSurveyByPatientOutreachGUID(ordered.PatientOutreachGUID).SuppliesNearlyExhausted);

            // Both outreach rows are counted across all statuses.
            Assert.Equal(2, GetPatientOutreachStatsByCompanyID(3).Sum(s => s.Count));
            SRWeeklyOutreachStatistics week = GetWeeklyOutreachStatistics(Now.AddDays(-7), Now).Single();
            // Only pending, now Deferred and one day old, falls in the past week; each week is
            // expected to start on a Monday.
            Assert.Equal((SROutreachStatus.Deferred, 1, DayOfWeek.Monday), (week.Status, week.Count, week.WeekStart.DayOfWeek));
        }

        [Fact]
        public void OrdersAreRecordedFilteredByStatusAndDateAndCounted()
        {
            SignInAsAdminOfNewCompany();
            Patient patient = AddPatient();
            // Fourteen months back at 10:00, so it lies outside a 12-month window and inside a day
            // that a date range can end on.
            DateTime oldDate = Now.AddMonths(-14).Date.AddHours(10);
            int recent = Order(patient, Now.AddDays(-2)), old = Order(patient, oldDate, SROrderStatus.Shipped);
            // Both orders come back newest first when no status filter applies.
            Assert.Equal(new[] { recent, old }, GetOrdersByCompanyID(false, All).Select(o => o.OrderID));
            // With the flag set, the Shipped order is left out.
            Assert.Equal(new[] { recent }, GetOrdersByCompanyID(true, All).Select(o => o.OrderID));
            // A window of -12 reaches back 12 months, so the 14-month-old order drops out.
            Assert.Equal(new[] { recent }, GetOrdersByCompanyID(false, All, true, -12).Select(o => o.OrderID));
            // The range ends at midnight of the old order's day, yet the 10:00 order is expected,
            // so the end bound covers that whole day.
            Assert.Equal(new[] { old }, GetOrdersByCompanyID(false, All, oldDate.Date.AddDays(-3), oldDate.Date).Select(o => o.OrderID));

            // Passing recent's ID updates that order to Shipped, so the filter that hides shipped
            // orders then returns nothing.
            Order(patient, Now, SROrderStatus.Shipped, recent);
            Assert.Empty(GetOrdersByCompanyID(true, All));
            // Over 2 months only the updated recent order counts; the 14-month-old one is outside
            // that span.
            SRMonthlyOrderStatistics month = GetOrderStatisticsByCompanyID(2).Single();
            Assert.Equal((SROrderStatus.Shipped, 1), (month.Status, month.Count));
        }

        [Fact]
        public void MaskPrescriptionsAreSavedAndQueuedWithTheirOrders()
        {
            int companyId = SignInAsAdminOfNewCompany();
            // RETURNING yields the new list item's ID, which the prescription uses as its
            // equipment ID.
            int mask = Sql<int>("INSERT INTO ListItem (CompanyId, ListType, Name) VALUES (@companyId, 7, 'Nasal mask') RETURNING ListItemId", new { companyId });
            Patient patient = AddPatient();
            // PatientID takes the patient's GUID here, not the numeric ID.
            Assert.True(SaveMaskPrescriptionERS(new SRPatientMaskPrescription { PatientID = patient.PatientGuid, EquipmentID = mask, PrescriptionDate = new DateTime(2026, 1, 5, 9, 0, 0) }));
            Assert.Equal("Nasal mask", PrescriptionsFacade.GetCurrentMaskPrescription(patient.PatientID).MaskName);
            // The prescription time is stored as an interaction whose time reads back as text in
            // this format.
            Assert.Equal("2026-01-05 09:00:00", Sql<string>("SELECT InteractionTime FROM Interaction WHERE PatientId = @PatientID AND InteractionType = 'MaskPrescription'", patient));
            // An equipment ID with no list item behind it makes the save return false.
            Assert.False(SaveMaskPrescriptionERS(new SRPatientMaskPrescription { PatientID = patient.PatientGuid, EquipmentID = mask + 1000 }, "ers"));

            int firstOrder = Order(patient, Now), secondOrder = Order(patient, Now);
            var first = new SRPatientMaskPrescription { PatientID = patient.PatientGuid, EquipmentID = mask };
            var second = new SRPatientMaskPrescription { PatientID = patient.PatientGuid, EquipmentID = mask };
            Assert.True(UpdateQueuedPrescription(first, firstOrder, "ers") && UpdateQueuedPrescription(second, secondOrder, "ers"));
            first.EquipmentDesc = "Medium";
            // Saving the same prescription with its order again updates its queue entry, so the
            // queue still holds two items.
            Assert.True(UpdateQueuedPrescription(first, firstOrder, "ers"));
            Assert.Equal("Medium", GetQueueItems(0, firstOrder).Single().EquipmentDesc);
            // Queue items can be filtered by order (0 for the company) or by company ID, and the
            // company view lists both entries in queue order.
            Assert.Equal(new[] { first.QueueID, second.QueueID }, GetQueueItems(companyId).Select(q => q.QueueID));

            Assert.True(DeleteQueuedItemsforOrder(firstOrder));
            Assert.Empty(GetQueueItems(0, firstOrder));
            Assert.Equal(second.QueueID, GetQueueItems().Single().QueueID);
            // Deleting an item that is already gone returns false.
            Assert.True(DeleteQueuedItem(second.QueueID) && !DeleteQueuedItem(second.QueueID));
        }

        [Fact]
        public void DashboardNotificationsComeFromTheNotificationTables()
        {
            SignInAsAdminOfNewCompany();
            Patient patient = AddPatient();
            // Two notifications with different categories; only the 'Low use' one is expected in
            // the clinical list.
            Sql<int>("INSERT INTO PatientNotification (PatientId, Category, Message, Created) VALUES (@PatientID, 1, 'Low use', datetime('now')), (@PatientID, 3, 'FOSQ', datetime('now'))", patient);
            // Placing an order is expected to create its own notification whose message starts
            // with "Resupply order".
            Order(patient, Now);
            SRNotification clinical = GetSupplyReplacementClinicalNotifications(1).Single();
            Assert.Equal(("Low use", patient.PatientID), (clinical.Message, clinical.PatientID));
            SRNotification order = GetSupplyReplacementOrderNotifications(1).Single();
            Assert.StartsWith("Resupply order", order.Message);
            // Deleting the order notification leaves the clinical one in place.
            DeleteNotification(order.NotificationGUID);
            Assert.Empty(GetSupplyReplacementOrderNotifications(1));
            Assert.Equal(clinical.NotificationGUID, GetSupplyReplacementClinicalNotifications(1).Single().NotificationGUID);
        }

        [Fact]
        public void UsersWithoutResupplyContextsAreRefused()
        {
            // The support user is signed in without the resupply contexts, so each call below must
            // throw.
            SecurityFacade.Authenticate(SupportName, SupportPassword);
            // Wrapping each call in an Action defers it until Assert.Throws runs it, so each call
            // is checked separately.
            foreach (Action call in new Action[]
            {
                () => GetCompanySettings(), () => GetOffices(), () => GetIneligiblePatients(All), () => GetOrdersByCompanyID(true, All, Now, Now), () => GetOrdersByCompanyID(true, All, Now),
                () => GetOrderStatisticsByCompanyID(1), () => DeleteNotification(Guid.Empty), () => SaveMaskPrescriptionERS(new SRPatientMaskPrescription())
            })
            {
                Assert.Throws<SecurityException>(call);
            }
        }
    }
}
