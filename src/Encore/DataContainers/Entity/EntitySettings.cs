using System.Collections.Generic;
using System.Linq;
using Encore.DataContainers.Entity.EntitySettingDefinition;

namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// A set of settings, as read for an entity or as to be saved.
    /// </summary>
    public class EntitySettings : List<EntitySetting>, IEntitySettings
    {
        /// <summary>The setting of the definition nearest the entity; null when there is none.</summary>
        public EntitySetting GetSettingByDefinition(SettingDefinition definition)
        {
            return this.FirstOrDefault(s => s.Definition == definition);
        }

        /// <summary>
        /// Sets the value of a definition at a level for an entity, adding the setting when it is not there yet.
        /// </summary>
        public void AddOrUpdateEntitySetting(object value, int entityId, SettingDefinition definition, EntityHierarchyLevel level)
        {
            EntitySetting setting = this.FirstOrDefault(s => s.Definition == definition && s.Level == level && s.EntityId == entityId);
            if (setting == null)
            {
                setting = new EntitySetting { Definition = definition, Level = level, EntityId = entityId, IsNew = true };
                Add(setting);
            }
            setting.SetValue(value);
        }
    }
}
