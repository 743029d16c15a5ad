using System;
using System.Globalization;
using Encore.DataContainers.Entity.EntitySettingDefinition;

namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The value of one setting at one level for one entity.
    /// </summary>
    public class EntitySetting
    {
        private string _value;

        public SettingDefinition Definition { get; set; }
        public EntityHierarchyLevel Level { get; set; }
        public int EntityId { get; set; }

        /// <summary>True when the setting is not stored yet.</summary>
        public bool IsNew { get; set; }

        /// <summary>True when the value changed since it was read.</summary>
        public bool WasModified { get; set; }

        /// <summary>The value as it is stored (invariant culture).</summary>
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    WasModified = true;
                }
            }
        }

        /// <summary>The value as the type asked for.</summary>
        public T GetValue<T>()
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, _value);
            }
            return (T)Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Sets the value from any value of the definition's type.</summary>
        public void SetValue(object value)
        {
            Value = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
