using System.Collections.Generic;
using Encore.DataContainers.Entity.EntitySettingDefinition;

namespace Encore.DataContainers.Entity
{
    /// <summary>A set of settings as read for an entity.</summary>
    public interface IEntitySettings : IList<EntitySetting>
    {
        /// <summary>The setting of the definition nearest the entity; null when there is none.</summary>
        EntitySetting GetSettingByDefinition(SettingDefinition definition);
    }
}
