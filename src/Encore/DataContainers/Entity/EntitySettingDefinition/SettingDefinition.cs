using System;

namespace Encore.DataContainers.Entity.EntitySettingDefinition
{
    /// <summary>
    /// What a setting is: its id, its name and the type of its value.
    /// Each definition exists once, in EntitySettingDefinitions.
    /// </summary>
    public class SettingDefinition
    {
        /// <summary>
        /// Id, name and type are set only here; the private setters let nothing outside change
        /// them.
        /// </summary>
        public SettingDefinition(int id, string name, Type valueType)
        {
            Id = id;
            Name = name;
            ValueType = valueType;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public Type ValueType { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
