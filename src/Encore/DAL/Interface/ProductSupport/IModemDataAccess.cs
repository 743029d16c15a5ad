using System.Collections.Generic;
using Encore.DataContainers.RDAS;

namespace Encore.DAL.Interface.ProductSupport
{
    /// <summary>
    /// Data access of modems, searched by the field that a filter type picks.
    /// </summary>
    public interface IModemDataAccess
    {
        /// <summary>The modems whose field of the filter type contains the value.</summary>
        IList<Modem> GetModems(ModemSearchFilterType filterType, string filterValue);
    }
}
