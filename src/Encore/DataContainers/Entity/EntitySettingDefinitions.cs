/*
 * Holds one SettingDefinition instance per known setting as a static field, gathers them in a
 * fixed array for listing and lookup by id, and maps each descriptor to the definitions it covers.
 * Definitions are compared by reference (EntitySettings matches them with ==), so callers must
 * pass these instances rather than build new ones with the same id.
 */
using System.Collections.Generic;
using System.Linq;
using Encore.DataContainers.Entity.EntitySettingDefinition;

namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The settings Encore knows; their application defaults are seeded in Schema.sql.
    /// </summary>
    public static class EntitySettingDefinitions
    {
        /// <summary>
        /// Ids run 1 to 12 in declaration order and must stay distinct, as lookup by id returns the
        /// first match.
        /// </summary>
        public static readonly SettingDefinition PatientGroupEnabled = new SettingDefinition(1, "PatientGroupEnabled", typeof(bool));
        public static readonly SettingDefinition PCMDeviceSNRequired = new SettingDefinition(2, "PCMDeviceSNRequired", typeof(bool));
        public static readonly SettingDefinition BiLevelRxTrialSupported = new SettingDefinition(3, "BiLevelRxTrialSupported", typeof(bool));
        public static readonly SettingDefinition MinHoursPerDay = new SettingDefinition(4, "MinHoursPerDay", typeof(int));
        public static readonly SettingDefinition BaseDaysCompliance = new SettingDefinition(5, "BaseDaysCompliance", typeof(int));
        public static readonly SettingDefinition NotificationFlagCMSCompliance = new SettingDefinition(6, "NotificationFlagCMSCompliance", typeof(bool));
        public static readonly SettingDefinition NotificationFlagOximetry = new SettingDefinition(7, "NotificationFlagOximetry", typeof(bool));
        public static readonly SettingDefinition PatientStartOfDayHour = new SettingDefinition(8, "PatientStartOfDayHour", typeof(int));
        public static readonly SettingDefinition LeakDisplayed = new SettingDefinition(9, "LeakDisplayed", typeof(int));
        public static readonly SettingDefinition UnitOfPressure = new SettingDefinition(10, "UnitOfPressure", typeof(int));
        public static readonly SettingDefinition UnitOfTemperature = new SettingDefinition(11, "UnitOfTemperature", typeof(int));
        public static readonly SettingDefinition UseNHSNumber = new SettingDefinition(12, "UseNHSNumber", typeof(bool));

        /// <summary>
        /// Static fields initialize in textual order, so the definitions must stay declared above
        /// this array or it would hold nulls; a definition left out here is unseen by every method
        /// below.
        /// </summary>
        private static readonly SettingDefinition[] _all =
        {
            PatientGroupEnabled, PCMDeviceSNRequired, BiLevelRxTrialSupported, MinHoursPerDay, BaseDaysCompliance,
            NotificationFlagCMSCompliance, NotificationFlagOximetry, PatientStartOfDayHour, LeakDisplayed,
            UnitOfPressure, UnitOfTemperature, UseNHSNumber
        };

        /// <summary>
        /// Each descriptor needs an entry, since the query below indexes this dictionary directly
        /// and a missing key throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<EntitySettingDescriptor, SettingDefinition[]> _byDescriptor = new Dictionary<EntitySettingDescriptor, SettingDefinition[]>
        {
            { EntitySettingDescriptor.Device, new[] { LeakDisplayed, UnitOfPressure, UnitOfTemperature } },
            { EntitySettingDescriptor.Therapy, new[] { MinHoursPerDay, BaseDaysCompliance } },
            { EntitySettingDescriptor.Patient, new[] { PatientStartOfDayHour } }
        };

        /// <summary>The definitions that bear any of the descriptors.</summary>
        public static IEnumerable<SettingDefinition> GetDefinitionsWithAnyOfTheseDescriptors(params EntitySettingDescriptor[] descriptors)
        {
            // Keeps _all's order and yields each definition once even when several descriptors
            // name it; no descriptors give nothing. Device and Therapy give MinHoursPerDay,
            // BaseDaysCompliance, LeakDisplayed, UnitOfPressure, UnitOfTemperature.
            return _all.Where(d => descriptors.Any(x => _byDescriptor[x].Contains(d)));
        }

        public static IEnumerable<SettingDefinition> GetAllSettingDefinitions()
        {
            return _all;
        }

        /// <summary>The definition with the id; null when there is none.</summary>
        public static SettingDefinition GetDefinitionById(int id)
        {
            // A linear scan; an unknown id such as 0 gives null.
            return _all.FirstOrDefault(d => d.Id == id);
        }
    }

    /// <summary>What a setting is about.</summary>
    public enum EntitySettingDescriptor
    {
        Device,
        Therapy,
        Patient
    }
}
