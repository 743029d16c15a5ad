using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DI;
using Encore.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Facades
{
    public class OfficeFacade
    {
        /// <summary>
        /// Which offices a list holds, by their state.
        /// </summary>
        public enum OfficeStateFilter
        {
            Active,
            Inactive,
            ActiveAndInactiveOffices
        }

        /// <summary>
        /// Resolved once per instance. Factory builds a new instance on every call, so each facade
        /// resolves this anew.
        /// </summary>
        private readonly IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");

        public static OfficeFacade Factory()
        {
            return new OfficeFacade();
        }

        /// <summary>The signed-in user's company's offices of a type in the state asked for.</summary>
        public List<Office> GetOffices(OfficeTypes officeType, OfficeStateFilter stateFilter)
        {
            // Makes one GetOfficeInfo call per brief, in the order the briefs come back. No briefs
            // gives an empty list.
            return _officeDataAccess.GetOfficeBriefs(SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID, officeType,
                Wrappers.OfficeManagement.IsActive(stateFilter)).Select(b => _officeDataAccess.GetOfficeInfo(b.OfficeId)).ToList();
        }

        /// <summary>The time zone of a patient: its offset from UTC.</summary>
        public EncoreTimeZone GetTzOffsetByPatient(int patientID)
        {
            return _officeDataAccess.GetTzOffsetByPatient(patientID);
        }

        /// <summary>
        /// The time zone of the user's office when it has one; offices keep none, so the time zone the user's requests
        /// come from (this server's, serving them here).
        /// </summary>
        public EncoreTimeZone GetTzOffsetByUser(string userName)
        {
            Office office = GetOfficeInfo(userName);
            // Offsets are in hours and may be fractional: a zone at UTC+5:30 gives 5.5, and one at
            // UTC-5 gives -5. The offset is taken at the current instant, so it reflects whatever
            // daylight saving applies right now.
            return office != null && office.TimeZone != null ? office.TimeZone
                : new EncoreTimeZone { TimeZoneOffset = System.TimeZoneInfo.Local.GetUtcOffset(System.DateTime.UtcNow).TotalHours };
        }

        /// <summary>A company's offices of every type in the state asked for.</summary>
        public List<Office> GetOffices(int companyId, OfficeStateFilter stateFilter)
        {
            // A null type passes no type to the brief lookup, unlike the overload above that
            // passes one.
            return _officeDataAccess.GetOfficeBriefs(companyId, null, Wrappers.OfficeManagement.IsActive(stateFilter))
                .Select(b => _officeDataAccess.GetOfficeInfo(b.OfficeId)).ToList();
        }

        /// <summary>Stores an office's name and type when they keep the office rules.</summary>
        public ValidationResults UpdateOffice(Office office)
        {
            // Loading the stored detail first keeps every field other than name and type as it is
            // stored.
            OfficeDetail detail = _officeDataAccess.GetOfficeDetail(office.Id);
            detail.Name = office.FacilityName;
            detail.OfficeType = office.Type;
            return new Wrappers.OfficeManagement().UpdateOffice(detail);
        }

        /// <summary>The office of a user; null when there is no such user.</summary>
        public Office GetOfficeInfo(string userName)
        {
            var identity = ((IUserDataAccess)DIContext.GetObject("UserDataAccess")).GetIdentity(userName);
            return identity != null ? _officeDataAccess.GetOfficeInfo(identity.OfficeId) : null;
        }
    }
}
