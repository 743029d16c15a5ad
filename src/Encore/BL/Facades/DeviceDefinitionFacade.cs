using System;
using System.Collections.Generic;
using Encore.BL.DeviceDefinition.Parser;
using Encore.DataContainers.Prescription;
using Encore.Exception;
using System.Threading;
using Encore.DataContainers.Security;
using System.Reflection;
using Encore.BL;

namespace Encore.BL.Facades
{
    /// <summary>
    /// Facades for opeartions related to device prescription
    /// </summary>
    public static class DeviceDefinitionFacade
    {
        /// <summary>
        /// Given a device model, get its country information by indexing into 
        /// equipmentdefinition_country.csv.
        /// </summary>
        /// <param name="model"> The device model [example: 159570].</param>
        /// <returns> Return a list of country parameter definitions </returns>
        /// <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to view device prescription information.</exception>
        public static List<CountryParameter> GetCountryInformation(string model)
        {
            // The permission check comes before any lookup, so an unauthorized caller never
            // reaches the definition data. Every method in this class follows the same
            // check-then-delegate order.
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                // The message reads Thread.CurrentPrincipal.Identity.Name, so a principal must be
                // set on the thread even on the failure path. Otherwise building the message
                // throws instead of the SecurityException.
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return DeviceDefinitionUtilities.GetCountryInformation(model);
        }

        /// <summary>
        /// Given a device model, get its device definition by index into 
        /// equipmentdefinition_en.xml.
        /// </summary>
        /// <param name="model"> The device model [example: 159570].</param>
        /// <param name="circuitType">The circuit type of the device.</param>
        /// <param name="mode">The mode of the device.</param>
        /// <param name="comfortType">The comfort type of the device.</param>
        /// <returns> Return a device definition. </returns>
        ///  <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to view device prescription information.</exception>
        public static DeviceUIPrescriptionDefinition GetDeviceDefinition(string model,
            string circuitType, string mode, string comfortType)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            // Only this method passes typeof(DeviceDefinitionBO) as the first argument. The other
            // arguments go through unchanged.
            return DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), model, circuitType, 
                mode, comfortType);
        }

        /// <summary>
        /// Given a device model, get its unit modes by index into
        /// equipmentdefinition_en.xml.
        /// </summary>
        /// <param name="model"> The device model [example: 1150T].</param>
        /// <returns> A dictionary of unit modes, keyed by circuit types. </returns>
        /// <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to view device prescription information.</exception>
        public static Dictionary<string, string> GetUnitModes(string model)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return DeviceDefinitionUtilities.GetUnitModes(model);
        }

        /// <summary>
        /// Given a device model and <paramref name="circuitType"/>
        /// and <paramref name="mode"/>, get its list of mode attributes
        /// by index into equipmentdefinition_en.xml.
        /// </summary>
        /// <remarks>
        /// An example of a mode attribute is Flex.
        /// </remarks>
        /// <param name="model"> The device model [example: 1150T].</param>
        /// <param name="circuitType">The type of circuit [example: Unknown].</param>
        /// <param name="mode">The device mode [example: CPAP].</param>
        /// <returns> Return a list of mode attributes. </returns>
        /// <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to edit device prescription information.</exception>
        public static List<string> GetUnitModeAttributes(string model, string circuitType, string mode)
        {
            // This method needs DevicePrescription.Edit, not View. A user with View rights alone
            // can read unit modes but gets a SecurityException here.
            if (!SecurityFacade.IsAuthorized("DevicePrescription.Edit"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return DeviceDefinitionUtilities.GetUnitModeAttributes(model, circuitType, mode);
        }

        /// <summary>
        /// Given a device model, get its list of possible model numbers
        /// by index into equipmentdefinition_en.xml.
        /// </summary>
        /// <param name="model"> The device model [example: card1].</param>
        /// <returns> Return a list of unit model numbers. </returns>
        /// <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to view device prescription information.</exception>
        public static List<string> GetUnitModelNumbers(string model)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return DeviceDefinitionUtilities.GetUnitModelNumbers(model);
        }

        /// <summary>
        /// Given a device model, get a list of supported transport types.
        /// </summary>
        /// <param name="model"> The device model [example: 1150T].</param>
        /// <returns> Return a Lit of supported transport types. </returns>
        /// <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to view device prescription information.</exception>
        public static List<string> GetSupportedTransportTypes(string model)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return DeviceDefinitionUtilities.GetSupportedTransportTypes(model);
        }

        /// <summary>
        /// Gets a dictionary of translations for values in the device definition import files.
        /// The dictionary will be keyed by the English values, and the value of the string will
        /// vary depending on the system's UI culture. If translations are not available, then
        /// the values will return in English.
        /// </summary>
        /// <returns>Returns a Dictionary of translation values keyed off of English values.</returns>
        /// <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to view device prescription information.</exception>
        public static Dictionary<string, string> GetTranslations()
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            // The culture comes from the calling thread's CurrentUICulture, so the same call can
            // give different text on different threads. Use the overload with an explicit culture
            // when the thread culture is not the user's.
            return DeviceDefinitionUtilities.GetTranslations(Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Gets a dictionary of translations for values in the device definition import files.
        /// The dictionary will be keyed by the English values, and the value of the string will
        /// vary depending on the given culture. If translations are not available, then
        /// the values will return in English.
        /// </summary>
        /// <param name="culture">The culture of the translations.</param>
        /// <returns>Returns a Dictionary of translation values keyed off of English values.</returns>
        /// <exception cref="SecurityException">Thrown when a user does not have permission 
        /// to view device prescription information.</exception>
        public static Dictionary<string, string> GetTranslations(System.Globalization.CultureInfo culture)
        {
            if (!SecurityFacade.IsAuthorized("DevicePrescription.View"))
            {
                throw new Encore.Exception.SecurityException(
                    Thread.CurrentPrincipal.Identity.Name + " not authorized to access this method.");
            }

            return DeviceDefinitionUtilities.GetTranslations(culture);
        }

        /// <summary>
        /// Gets the device definition importer.
        /// </summary>
        /// <returns>Returns the device definition importer.</returns>
        /// <exception cref="SecurityException">Thrown if the user does not have access.</exception>
        public static DeviceDefinitionImporter GetDeviceDefinitionImporter()
        {
            // This needs a different permission from the rest of the class. It also uses the
            // SecurityException constructor that takes the declaring type rather than the user
            // name.
            if (!SecurityFacade.IsAuthorized("SystemSettings.MaintainLists.AddDevice"))
            {
                throw new Encore.Exception.SecurityException("Unauthorized access",
                    MethodBase.GetCurrentMethod().DeclaringType);
            }

            // The "as" cast gives null, not an exception, when the identity is not an
            // EncoreIdentity.
            var encoreIdentity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            // A non-Encore identity gives company 0, so the importer is still built, just with
            // company 0.
            var companyId = encoreIdentity != null
                ? encoreIdentity.CompanyId
                : 0;

            // The importer receives the user name and company ID as they are at this call.
            return new DeviceDefinitionImporter(Thread.CurrentPrincipal.Identity.Name, companyId);
        }
    }
}
