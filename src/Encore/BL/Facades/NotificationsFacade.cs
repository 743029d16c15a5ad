/*
 * Exposes the business layer's notification operations as static methods. Each method forwards its
 * arguments unchanged to one INotifications object and returns that object's result, including any
 * out page counts or record totals. The object is fetched from the DI context under the key
 * "Notifications" once, when the class is first used, and every caller then shares it for the life
 * of the application domain. No method here filters, checks or alters data, so paging, sorting,
 * access-level and merging rules all live in the implementation behind the interface. Callers need
 * no setup or call order beyond the DI context being able to supply that object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Encore.BL.Interface.Notification;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Security;
using Encore.DI;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.BL.Facades
{
   /// <summary>
   /// Static, so its only state is the shared interface reference. Every thread that calls it
   /// reaches the same implementation, and whether concurrent calls are allowed depends on that
   /// implementation.
   /// </summary>
   public static class NotificationsFacade
   {
      #region Implementation Variables

      /// <summary>
      /// Set by the static field initializer, so the lookup happens once, before the first member
      /// runs. If the lookup returns an object that does not implement INotifications, the cast
      /// throws and the type fails to initialise, and every later call on this class throws
      /// TypeInitializationException. A null result instead surfaces as a NullReferenceException on
      /// each call.
      /// </summary>
      private static readonly INotifications _notifications = 
                     (INotifications) DIContext.GetObject( "Notifications" );

      #endregion

      #region Patient Notification by Patient Id
      public static IList<AccessLevelCarrier<PatientNotification>>
                        GetNotificationsByPatient( int patientId, NotificationCategory notificationCategory )
      {
         return _notifications.GetNotificationsByPatient( patientId, notificationCategory );
      }

      /// <summary>
      /// Paged variant: page, resultsPerPage, orderBy and sortOrder are passed through as given
      /// with no range or value check here, and pageCount is whatever the implementation assigns.
      /// </summary>
      public static IList<AccessLevelCarrier<PatientNotification>>
                        GetNotificationsByPatient( int patientId,
                                                   NotificationCategory notificationCategory,
                                                   int page, 
                                                   int resultsPerPage, 
                                                   string orderBy, 
                                                   string sortOrder, 
                                                   out int pageCount )
      {
         return _notifications.GetNotificationsByPatient( patientId, 
                                                          notificationCategory, 
                                                          page, 
                                                          resultsPerPage, 
                                                          orderBy, 
                                                          sortOrder, 
                                                          out pageCount );
      }
      #endregion

      #region Patient Notification by User
      /// <summary>
      /// Returns the same carrier list type as the other patient queries, not a numeric count. The
      /// paging arguments and pageCount behave as in the paged patient query.
      /// </summary>
      public static IList< AccessLevelCarrier<PatientNotification> >
                     GetNotificationCountsByUser( string username, 
                                                  PatientSearchType sType,
                                                  NotificationCategory notificationCategory,
                                                  int page, 
                                                  int resultsPerPage, 
                                                  string orderBy, 
                                                  string sortOrder, 
                                                  out int pageCount )
      {
         return _notifications.GetNotificationCountsByUser( username, 
                                                            sType, 
                                                            notificationCategory, 
                                                            page, 
                                                            resultsPerPage, 
                                                            orderBy, 
                                                            sortOrder, 
                                                            out pageCount );
      }

      public static IList< AccessLevelCarrier<PatientNotification> >
                           GetNotificationsByUser( string username, 
                                                   NotificationCategory notificationCategory,
                                                   PatientSearchType sType )
      {
         // The argument order differs from the counts method above: the category comes before the
         // search type here, so the two calls are not interchangeable by position.
         return _notifications.GetNotificationsByUser( username, notificationCategory, sType );

      }
      #endregion

      #region PriorityItems
      public static IList<PriorityItem>
                     GetPriorityItemsByUser( string username,
                                             NotificationCategory notificationCategory,
                                             PatientSearchType patientGroup )
      {
         return _notifications.GetPriorityItemsByUser( username, notificationCategory, patientGroup );
      }
      #endregion

      #region Delete Notification(s)
      /// <summary>
      /// Takes notification ids. Whether an empty or null list is accepted is decided by the
      /// implementation, since nothing is checked before forwarding.
      /// </summary>
      public static void DeleteNotifications( IList<int> ids )
      {
         _notifications.DeleteNotifications( ids );
      }

      /// <summary>
      /// Acknowledges by raw ids, whereas MarkAsAcknowledged further down works from PriorityItem
      /// objects.
      /// </summary>
      public static void AcknowledgeNotifications( IList<int> ids )
      {
         _notifications.AcknowledgeNotifications( ids );
      }

      public static void DeleteNotificationsByPatient( int patientId, 
                                                       NotificationCategory notificationCategory )
      {
         _notifications.DeleteNotificationsByPatient( patientId, notificationCategory );
      }
      #endregion

      #region Notification Generation
      /// <summary>
      /// This overload passes no download dates at all, not nulls, so it reaches the
      /// implementation's shorter overload rather than the one taking a download window.
      /// </summary>
      public static void GenerateNotifications( int companyId, int patientId, NotificationEvent notificationReasons, 
                                                string data, TransportTypes transportType )
      {
         _notifications.GenerateNotifications( companyId, patientId, notificationReasons, data, transportType );
      }

      public static void GenerateNotifications( int companyId, int patientId, NotificationEvent notificationReasons, 
                                                string data, DateTime? downloadStart, DateTime? downloadEnd, 
                                                TransportTypes transportType )
      {
         _notifications.GenerateNotifications( companyId, patientId, notificationReasons, data, 
                                               downloadStart, downloadEnd, transportType );
      }

      #endregion

      #region Notification Security
      /// <summary>
      /// Takes and returns carrier lists, so its result can feed the other facade methods that
      /// accept AccessLevelCarrier lists, such as the merge overload below.
      /// </summary>
      public static IList<AccessLevelCarrier<PatientNotification>>
                  ProcessNotificationsWithAccessLevels(IList<AccessLevelCarrier<PatientNotification>> notes)
      {
         return _notifications.ProcessNotificationsWithAccessLevels( notes );
      }
      #endregion

      #region Company QueueNotifications (Modems, etc)
      /// <summary>
      /// searchValue is typed as Object, so its expected runtime type depends on searchType, and
      /// the facade performs no conversion. totalNumberOfRecords is a record total, unlike the page
      /// counts returned by the patient queries.
      /// </summary>
      public static IList<CompanyNotification>
            GetModemNotificationsForCompanyByUser( string username, 
                                                   int companyID, 
                                                   int pageNumber,
                                                   int pageSize, 
                                                   ModemNotificationSearchType searchType, 
                                                   Object searchValue,
                                                   FilterFunction dateSearchOperator,
                                                   SortOrder sortOrder,
                                                   ModemNotificationsSortColumn sortColumn,
                                                   out int totalNumberOfRecords )
      {
         return _notifications.GetModemNotificationsForCompanyByUser( username, 
                                                                      companyID, 
                                                                      pageNumber,
                                                                      pageSize,
                                                                      searchType, 
                                                                      searchValue, 
                                                                      dateSearchOperator,
                                                                      sortOrder,
                                                                      sortColumn,
                                                                      out totalNumberOfRecords );
      }
      #endregion

      #region Support functions
      /// <summary>
      /// Three overloads share this name. The compile-time type of the argument picks which
      /// implementation method receives the notification.
      /// </summary>
      public static void InsertNotfication( PatientNotification patientNotification )
      {
         _notifications.InsertNotfication( patientNotification );
      }

      public static void InsertNotfication( PhysicianNotification physicianNotification )
      {
         _notifications.InsertNotfication( physicianNotification );
      }

      public static void InsertNotfication( CompanyNotification companyNotification )
      {
         _notifications.InsertNotfication( companyNotification );
      }

      public static void GenerateEDIRelatedNotifications( int companyId, NotificationEvent notificationReason,
                                                          NotificationType notificationType )
      {
         _notifications.GenerateEDIRelatedNotifications( companyId, notificationReason, notificationType );
      }

      public static void GenerateQuestionnaireNotification( PatientNotification patientNotification )
      {
         _notifications.GenerateQuestionnaireNotification( patientNotification );
      }
      #endregion

      #region Merge
      /// <summary>
      /// Two overloads let both bare notifications and access-level-wrapped ones be merged without
      /// unwrapping them first.
      /// </summary>
      public static IList<PatientNotification> MergePatientNotifications( IList<PatientNotification> notes )
      {
         return _notifications.MergePatientNotifications( notes );
      }

      public static IList<AccessLevelCarrier<PatientNotification>>
         MergePatientNotifications( IList<AccessLevelCarrier<PatientNotification>> notes )
      {
         return _notifications.MergePatientNotifications( notes );
      }
      #endregion

      #region Mark as acknowledged
      /// <summary>
      /// Acknowledges through PriorityItem objects, such as those returned by
      /// GetPriorityItemsByUser, instead of notification ids.
      /// </summary>
      public static void MarkAsAcknowledged( IList<PriorityItem> priorityItems)
      {
         _notifications.MarkAsAcknowledged( priorityItems );
      }
      #endregion

      #region CMS
      /// <summary>
      /// Sets the CMS Notification Required flag
      /// </summary>
      /// <param name="patientId"></param>
      public static void SetCMSAchievedNotificationRequiredFlag( int patientId )
      {
         _notifications.SetCMSAchievedNotificationRequiredFlag( patientId );
      }
      #endregion


   }
}
