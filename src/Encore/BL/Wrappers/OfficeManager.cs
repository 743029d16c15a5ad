using System.Collections.Generic;
using Encore.BL.Facades;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.Entity;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Wrappers
{
    /// <summary>
    /// Office details and DME offices with their settings and logo.
    /// </summary>
    public class OfficeManager
    {
        private readonly IOfficeDataAccess _officeDataAccess = (IOfficeDataAccess)DIContext.GetObject("OfficeDataAccess");
        private readonly OfficeManagement _officeManagement = new OfficeManagement();

        /// <summary>The offices of a company of a type in the state asked for.</summary>
        public List<OfficeBrief> GetOfficeBriefs(int companyId, OfficeTypes typeFilter, OfficeFacade.OfficeStateFilter stateFilter)
        {
            return _officeDataAccess.GetOfficeBriefs(companyId, typeFilter, OfficeManagement.IsActive(stateFilter));
        }

        /// <summary>An office; null when there is none.</summary>
        public OfficeDetail GetOfficeDetail(int officeId)
        {
            return _officeDataAccess.GetOfficeDetail(officeId);
        }

        /// <summary>Stores the changes of an office with its settings and, when given, its logo, when all keep the rules.</summary>
        public ValidationResults UpdateDMEOffice(OfficeDetail officeDetail, EntitySettings officeSettings, byte[] officeLogo)
        {
            ValidationResults results = _officeManagement.ValidateOffice(officeDetail);
            results.AddAllResults(((IEntitySettingsValidator)DIContext.GetObject("EntitySettingsValidator")).Validate(officeSettings));
            if (results.IsValid)
            {
                _officeDataAccess.UpdateOffice(officeDetail);
                _officeManagement.SaveOfficeSettingsAndLogo(officeDetail.OfficeId, officeSettings, officeLogo);
            }
            return results;
        }
    }
}
