// Stand-in for Catel (Catel.Data.PropertyData): the handle of one property registered with
// ModelBase.RegisterProperty. Values are stored per model instance, keyed by this object.
using System;
using System.ComponentModel;

namespace Catel.Data
{
    /// <summary>
    /// Describes one registered property: its name (always the CLR property name), declared type,
    /// default value (already converted to the declared type), an optional change callback and
    /// whether it takes part in serialization. Created only by ModelBase.RegisterProperty.
    /// </summary>
    public class PropertyData
    {
        internal PropertyData(string name, Type type, object defaultValue,
            EventHandler<PropertyChangedEventArgs> propertyChangedEventHandler, bool includeInSerialization)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (type == null) throw new ArgumentNullException("type");
            Name = name;
            Type = type;
            PropertyChangedEventHandler = propertyChangedEventHandler;
            IncludeInSerialization = includeInSerialization;
            // A null default on a value type reads as default(type); a number of another type
            // (an Int32 0 for a UInt32 property) is converted to the declared type here.
            DefaultValue = ValueConversion.ConvertOrThrow(defaultValue, type, name);
        }

        internal string Name { get; private set; }

        internal Type Type { get; private set; }

        internal object DefaultValue { get; private set; }

        internal EventHandler<PropertyChangedEventArgs> PropertyChangedEventHandler { get; private set; }

        internal bool IncludeInSerialization { get; private set; }

        /// <summary>
        /// The registered name and type, for debugging.
        /// </summary>
        public override string ToString()
        {
            return Name + " (" + Type.Name + ")";
        }
    }
}
