using System;
using System.Collections.Generic;
using Encore.BL.DeviceDefinition.Parser;
using System.Threading;
using Encore.Exception;
using Encore.DAL.Interface;
using Encore.DI;

namespace Encore.BL.Facades
{
    /// <summary>
    /// Device lookups that need translated display text. Each public method checks permissions
    /// before reaching the data.
    /// </summary>
    public static class DeviceInfoFacade
    {

        /// <summary>
        /// Gets a dictionary of translations for values in the device definition import files.
        /// The dictionary will be keyed by the English values, and the value of the string will
        /// vary depending on the given culture. If translations are not available, then
        /// the values will return in English.
        /// </summary>
        /// <param name="culture">The culture of the translations.</param>
        /// <returns>Returns a Dictionary of translation values keyed off of English values.</returns>
        public static Dictionary<string, string> GetTranslations(System.Globalization.CultureInfo culture)
        {
            // Same View check and same delegation as
            // DeviceDefinitionFacade.GetTranslations(CultureInfo).
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return DeviceDefinitionUtilities.GetTranslations(culture);
        }

        public static IList<KeyValuePair<string, string>> GetSupportedDevice(
            string modeID, string deviceCategory, bool deviceSupportsDualMode, System.Globalization.CultureInfo culture, bool sortByUserDefinedOrder)
        {
            // The caller needs Edit here. GetTranslations below also checks View, so the call
            // succeeds only when both permissions are granted.
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            // Translations are loaded before the data access call. A caller without View fails
            // before any device query runs.
            var translations = GetTranslations(culture);
            
            // The data access object is looked up by name in the DI container on every call. If
            // the registered object does not implement IDeviceDataAccess, the cast throws
            // InvalidCastException.
            var dal = (IDeviceDataAccess)DIContext.GetObject("DeviceDataAccess");
            var result = dal.GetSupportedDevice(modeID, deviceCategory, deviceSupportsDualMode, sortByUserDefinedOrder);

            IList<KeyValuePair<string, string>> transformedResult = new List<KeyValuePair<string, string>>();
            string value;

            foreach (var item in result)
            {
                // An item with no translation keeps its own text as the display value, so no
                // device is dropped. The key is always the untranslated value, and the output
                // keeps the data access order.
                if (!translations.TryGetValue(item, out value))
                {
                    value = item;
                }

                // The output is a list of pairs, not a dictionary, so a duplicate item in the
                // result gives a duplicate pair instead of an error.
                transformedResult.Add(new KeyValuePair<string, string>(item, value));
            }

            return transformedResult;
        }
    }
}
