/*
 * Exposes the My Day views and the acknowledge and delete actions as static calls that go to one
 * MyDayManagement instance shared by all calls. Each method first reads the current thread's
 * principal and passes it to the business object along with the caller's arguments, so callers
 * never supply the user themselves. Results and out counts come back from the business object
 * unchanged.
 */
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Security;
using System.Threading;
using Encore.DataContainers.People;
using Encore.DataContainers.Communications;

namespace Encore.BL.Facades
{
    public static class MyDayManagementFacade
    {
        /// <summary>
        /// Assigned once by the static constructor and never replaced, so every call and thread
        /// uses the same instance.
        /// </summary>
        private static MyDayManagement _myDayBO;

        static MyDayManagementFacade()
        {
            _myDayBO = MyDayManagement.GetInstance();
        }

        #region Call-through methods

        /// <summary>
        /// The as-cast gives null rather than throwing when Thread.CurrentPrincipal is not an
        /// EncorePrincipal, and that null is passed on as is.
        /// </summary>
        public static IList<MyDayNavDataItem> GetNavigationDataSource(PatientSearchType searchType, Status status)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // passes the result from MyDayManagement
            return _myDayBO.CreateNavigationDataSource(searchType, principal, status);
        }

        /// <summary>
        /// Paging and sort values are forwarded untouched, and recordCount is filled in by the
        /// business object. Of these methods, only this one also passes a culture LCID.
        /// </summary>
        public static IList<MyDayCompanyItem> GetCompanyItems(IList<MyDayNavItemType> itemTypes, PatientSearchType st, Status status, 
            int cultureLCID, int page, int pageSize, string orderBy, string sortOrder, out int recordCount)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // passes the result from MyDayManagement
            return _myDayBO.GetCompanyItems(itemTypes, st, principal, status, cultureLCID, page, pageSize, orderBy, sortOrder, out recordCount);

        }

        /// <summary>
        /// Has the same paging and sort inputs as GetCompanyItems but no culture LCID. recordCount
        /// again comes from the business object.
        /// </summary>
        public static IList<MyDayPatientInfo> GetPatientList(IList<MyDayNavItemType> itemTypes, PatientSearchType st, Status status,
            int page, int pageSize, string orderBy, string sortOrder, out int recordCount)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // passes the result from MyDayManagement
            return _myDayBO.GetPatientList(itemTypes, st, principal, status, page, pageSize, orderBy, sortOrder, out recordCount);

        }

        public static IList<MyDayItemDetailCount> GetDetailTotals(IList<MyDayNavItemType> itemTypes, Status status, int patientID)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // passes the result from MyDayManagement
            return _myDayBO.GetDetailTotals(itemTypes, status, principal, patientID);
        }

        public static IList<Reminder> GetRemindersDetail(Status status, int patientID)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // passes the result from MyDayManagement
            return _myDayBO.GetRemindersDetail(status, principal, patientID);
        }

        public static IList<PatientNotification> GetNotificationsDetail(MyDayNavItemType navType, Status status, int patientID)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // passes the result from MyDayManagement
            return _myDayBO.GetNotificationsDetail(navType, status, principal, patientID);
        }

        /// <summary>
        /// Returns nothing, so a caller sees the outcome only as the call finishing or
        /// MyDayManagement throwing. DeleteByPatient below works the same way.
        /// </summary>
        public static void AcknowledgeByPatient(IList<MyDayNavItemType> itemTypes, Status status, int patientID)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // delegates to MyDayManagement
            _myDayBO.AcknowledgeByPatient(itemTypes, status, principal, patientID);
        }

        public static void DeleteByPatient(IList<MyDayNavItemType> itemTypes, Status status, int patientID)
        {
            // Get the principal
            EncorePrincipal principal = Thread.CurrentPrincipal as EncorePrincipal;
            // delegates to MyDayManagement
            _myDayBO.DeleteByPatient(itemTypes, status, principal, patientID);
        }

        #endregion
    }
}
