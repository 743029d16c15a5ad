/*
 * Serves patient history and contact features: interaction reports, contact entry with auditing,
 * lookup lists for clinicians, contact types and reasons, device prescription corruption checks
 * and HL7 status queries. Data access objects are resolved once by name from DIContext in static
 * initializers and shared by all threads, while the device prescription object is kept per thread.
 * Methods that read or write patient data check a named permission with SecurityFacade and throw
 * SecurityException when it is missing. The corruption check and the two HL7 queries call through
 * without that check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using Encore.Auditor;
using Encore.BL.Interface.Prescription;
using Encore.BL.Security;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Exception;

using Microsoft.Practices.EnterpriseLibrary.Validation;

using Obtedex.HL7.HL7Encore.DAL.Interface;
using Encore.BL.Validation.Interface;

namespace Encore.BL.Facades
{
    public static class PatientHistoryFacade
    {
        /// <summary>
        /// If any of these DIContext casts fails, the type initializer throws and the class cannot
        /// be used afterwards.
        /// </summary>
        private static IPatientDataAccess _patientDataAccess = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
        private static IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");
        private static IListDataAccess _listDataAccess = (IListDataAccess)DIContext.GetObject("ListDataAccess");
        private static PatientFacade _patientBO = PatientFacade.Factory();
        private static IHL7DataAccess _hl7DataAccess = (IHL7DataAccess)DIContext.GetObject("HL7DataAccess");

        /// <summary>
        /// ThreadStatic gives each thread its own instance. An initializer here would run only for
        /// the first thread, so the DeviceRxBO property creates the instance lazily instead.
        /// </summary>
        [ThreadStatic]
        private static IDeviceRxBO _deviceRxBO;

        private static IDeviceRxBO DeviceRxBO
        {
            get
            {
                // Created on first use per thread. Later calls on the same thread reuse the
                // instance and whatever it last loaded.
                if (_deviceRxBO == null)
                {
                    _deviceRxBO = (IDeviceRxBO)DIContext.GetObject("DeviceRxBO");
                }
                return _deviceRxBO;
            }
        }


        
        public static IList<InteractionData> GetInteractionReportsByPatient(int patientID)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.History"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.",
                                         MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientDataAccess.GetInteractionReportsByPatient(patientID);
        }

        
        public static ValidationResults AddContact(ContactData contact)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Contacts.Edit"))
            {
                throw new SecurityException("Unauthorized access",
                                            MethodBase.GetCurrentMethod().DeclaringType);
            }
            // Validation is done by PatientFacade. The audit entry is written only when the
            // results are valid; invalid results go back to the caller unaudited.
            ValidationResults results = _patientBO.AddContactWithValidation(contact);
            if (results.IsValid)
            {
                // Company and office are both looked up from the patient ID, the office by passing
                // the patient ID as a person ID.
                AuditBL.LogAudit(UserAction.PatientContacted, GetPatientCompanyID(contact.PatientID),
                                 GetOfficeIDFromPatient(contact.PatientID), 0, contact.PatientID, string.Empty);
            }
            return results;
        }

        
        public static IList<GenericListItem> GetClinicians()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Contacts"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.",
                                         MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _listDataAccess.GetClinicians();
        }

        
        public static IList<EncoreListItem> GetContactTypes()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Contacts"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.",
                                         MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _listDataAccess.GetActiveListItems(ListTypes.CommunicationType);
        }

        
        public static IList<EncoreListItem> GetContactReasons()
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Contacts"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.",
                                         MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _listDataAccess.GetActiveListItems(ListTypes.CommunicationReason);
        }

        
        public static IList<ContactData> GetPatientContacts(int patientId)
        {
            if (!SecurityFacade.IsAuthorized("PatientDetail.Contacts"))
            {
                throw new SecurityException(Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.",
                                         MethodBase.GetCurrentMethod().DeclaringType);
            }
            return _patientBO.GetContactsByPatient(patientId);
        }

        
        public static bool IsDevicePrescriptionCorrupted(int interactionId)
        {
            // Load must precede the check because both act on the same per-thread instance, so the
            // check reads the state loaded for this interaction ID.
            DeviceRxBO.LoadByInteractionID(interactionId);
            return DeviceRxBO.CheckIfCorrupted();
        }

        // --------------------------------------------------------------------

        public static bool SystemHasHL7Enabled()
        {
            // When the principal is not an EncoreIdentity, the company ID stays 0 and the settings
            // are requested for that ID.
            EncoreIdentity encoreIdentity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int companyId = 0;
            if (encoreIdentity != null) 
                companyId = encoreIdentity.CompanyId;
            return _hl7DataAccess.GetHL7Settings(companyId).HL7Enabled;
        }

        // --------------------------------------------------------------------

        public static bool IsInteractionPending(int interactionID)
        {
            return _hl7DataAccess.IsInteractionPending(interactionID);
        }

        // Helpers

        private static int GetPatientCompanyID(int patientID)
        {
            return _patientDataAccess.GetPatientCompanyId(patientID);
        }

        private static int GetOfficeIDFromPatient(int patientID)
        {
            return _officeDataAccess.GetOfficeIdByPersonId(patientID);
        }

    }
}
