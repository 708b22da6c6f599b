// Stand-in for Catel (Catel.Data.PropertyData): the handle of one property registered with
// ModelBase.RegisterProperty. Values are stored per model instance, keyed by this object.
using System;
using System.Globalization;

namespace Catel.Data
{
    /// <summary>
    /// Describes one registered property: its name (always the CLR property name) and its default
    /// value (already converted to the declared type). Created only by ModelBase.RegisterProperty.
    /// </summary>
    public class PropertyData
    {
        internal PropertyData(string name, Type type, object defaultValue)
        {
            Name = name;
            // A null default on a value type reads as default(type); a number of another type
            // (an Int32 0 for a UInt32 or UInt64 property) is converted to the declared type.
            if (defaultValue == null)
            {
                DefaultValue = type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            else if (type.IsInstanceOfType(defaultValue))
            {
                DefaultValue = defaultValue;
            }
            else
            {
                DefaultValue = Convert.ChangeType(defaultValue, type, CultureInfo.InvariantCulture);
            }
        }

        internal string Name { get; private set; }

        internal object DefaultValue { get; private set; }
    }
}
