using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.SR;

namespace Encore.DAL.Interface.SupplyReplacement
{
    /// <summary>
    /// Data access of supply replacement: company settings, outreach accounts and the equipment it offers.
    /// </summary>
    public interface ISupplyReplacementDataAccess
    {
        /// <summary>Stores a company's supply-replacement settings.</summary>
        void EnableCompanyForSR(SRCompany company);

        /// <summary>A company's settings; null when it has none.</summary>
        SRCompany GetSupplyReplacementCompanySettings(int companyId);

        IEnumerable<SROutreachEngineAccount> GetSROutreachEngineAccounts();

        /// <summary>The company's active items of the equipment list, each marked when supply replacement offers it.</summary>
        List<SREquipment> GetEquipmentList(int companyId, EquipmentType equipmentType);

        /// <summary>Stores which of the company's items supply replacement offers.</summary>
        /// <exception cref="System.ArgumentException">when an item is not on the company's lists.</exception>
        void UpdateEquipments(int companyId, List<SREquipment> equipments);
    }
}
