using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Settings;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Offices of companies. RemoveOffice only marks an office inactive, so removed offices still
    /// resolve by id, name and guid.
    /// </summary>
    public interface IOfficeDataAccess
    {
        /// <summary>The offices of a company, of a type (null for all) and state (null for active and inactive).</summary>
        List<OfficeBrief> GetOfficeBriefs(int companyId, OfficeTypes? officeType, bool? active);

        /// <summary>An office; null when there is none.</summary>
        OfficeDetail GetOfficeDetail(int officeId);

        /// <summary>An office with address and logo; null when there is none.</summary>
        Office GetOfficeInfo(int officeId);

        /// <summary>The offices a user works in: its own, and for a system administrator all of its company's.</summary>
        List<Office> GetAllOffices(string username);

        /// <summary>Stores a new, active office with a new guid and returns its id.</summary>
        int AddOffice(OfficeDetail officeDetail);

        /// <summary>
        /// No office id is passed; the detail itself names the office to change.
        /// </summary>
        void UpdateOffice(OfficeDetail officeDetail);

        /// <summary>Marks an office inactive.</summary>
        void RemoveOffice(int officeId);

        /// <summary>
        /// The logo is raw bytes. GetOfficeInfo returns it together with the address.
        /// </summary>
        byte[] GetOfficeLogo(int officeId);

        /// <summary>
        /// The logo is stored through its own call, apart from UpdateOffice.
        /// </summary>
        void SetOfficeLogo(int officeId, byte[] logo);

        /// <summary>The office of a person (a user or a patient); 0 when there is none.</summary>
        int GetOfficeIdByPersonId(int personId);

        /// <summary>
        /// Looked up by patient, not by office.
        /// </summary>
        EncoreTimeZone GetTzOffsetByPatient(int patientID);

        /// <summary>The office of that name in the company; 0 when there is none.</summary>
        int GetOfficeIdByName(int companyId, string officeName);

        /// <summary>The office of that external ID and type in the company; 0 when there is none.</summary>
        int GetOfficeIdByExternalId(string externalId, OfficeTypes officeType, int companyId);

        /// <summary>
        /// A Guid cannot be null, so this does not signal a missing office by null.
        /// GetOfficeIDByGuid, the reverse lookup, gives 0 for an unknown guid.
        /// </summary>
        Guid GetOfficeGuidByID(int officeId);

        /// <summary>The office of the guid; 0 when there is none.</summary>
        int GetOfficeIDByGuid(Guid officeGuid);

        /// <summary>
        /// An enum value comes back, so a missing office cannot be signalled by null here.
        /// </summary>
        OfficeTypes GetOfficeTypeByID(int officeId);

        /// <summary>
        /// Takes the company id, unlike IAppConfigDataAccess.GetCompanyName, which names the
        /// signed-in user's company.
        /// </summary>
        string GetCompanyNameById(int companyId);

        /// <summary>
        /// One page (1 = first) of the active offices of a company and type other than the given office,
        /// registered or not, sorted as the view says; the count of all of them comes back too.
        /// </summary>
        List<OfficeSearchResult> GetOfficeSearchResultsOfSameType(int officeId, int companyId, bool registered,
            OfficeTypes officeType, int page, int pageSize, GridView view, out int results);
    }
}
