// Stand-in for Catel (Catel.Data.ModelBase): base class of the program's models (and, through
// ViewModelBase, of its view models). Registered properties, per-instance storage keyed by
// PropertyData, defaults, change notification, Clone and the serialization constructor.
// Names no WPF type, so models run without WPF (tests on Linux).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace Catel.Data
{
    /// <summary>
    /// Base class for models. Subclasses register each property once, in a static field:
    /// <c>public static readonly PropertyData XProperty = RegisterProperty("X", typeof(T));</c>
    /// and read and write it with GetValue/SetValue. Values live in this instance only; an unset
    /// property reads as its registered default. SetValue is thread-safe and raises
    /// PropertyChanged on the calling thread when the value changes.
    /// </summary>
    [Serializable]
    public abstract class ModelBase : INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// The type RegisterProperty returns. Being nested here, the name PropertyData inside every
        /// model and view model finds this type before any imported namespace, so files that also
        /// import System.Management (which has its own PropertyData) still compile.
        /// </summary>
        public sealed class PropertyData : Catel.Data.PropertyData
        {
            internal PropertyData(string name, Type type, object defaultValue,
                EventHandler<PropertyChangedEventArgs> propertyChangedEventHandler, bool includeInSerialization)
                : base(name, type, defaultValue, propertyChangedEventHandler, includeInSerialization)
            {
            }
        }

        /// <summary>
        /// Registered properties of each runtime type, found from its static PropertyData fields
        /// (the registered name always equals the CLR property name).
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, Catel.Data.PropertyData>> s_propertiesByType =
            new ConcurrentDictionary<Type, Dictionary<string, Catel.Data.PropertyData>>();

        private object _sync = new object();
        private Dictionary<Catel.Data.PropertyData, object> _values = new Dictionary<Catel.Data.PropertyData, object>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected ModelBase()
        {
        }

        /// <summary>
        /// Serialization constructor: restores every value written by GetObjectData whose name is
        /// a registered property of this type.
        /// </summary>
        protected ModelBase(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                return;
            }
            Dictionary<string, Catel.Data.PropertyData> properties = GetRegisteredProperties(GetType());
            foreach (SerializationEntry entry in info)
            {
                Catel.Data.PropertyData property;
                if (properties.TryGetValue(entry.Name, out property))
                {
                    object value;
                    if (ValueConversion.TryConvert(entry.Value, property.Type, out value))
                    {
                        _values[property] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Validation does not exist in this stand-in, so this flag only records the request; the
        /// program sets it to true at startup.
        /// </summary>
        public static bool SuspendValidationForAllModels { get; set; }

        /// <summary>
        /// Registers a property. defaultValue null on a value type means default(type); a number
        /// of another numeric type is converted to <paramref name="type"/>.
        /// <paramref name="propertyChangedEventHandler"/>, when given, is called with the instance
        /// after each change; <paramref name="includeInSerialization"/> false leaves the value out
        /// of GetObjectData.
        /// </summary>
        protected static PropertyData RegisterProperty(string name, Type type, object defaultValue = null,
            EventHandler<PropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true)
        {
            return new PropertyData(name, type, defaultValue, propertyChangedEventHandler, includeInSerialization);
        }

        /// <summary>
        /// Same as the non-generic overload; T may differ from <paramref name="type"/> (an Int32
        /// default for a UInt32 property), the default is converted to <paramref name="type"/>.
        /// </summary>
        protected static PropertyData RegisterProperty<T>(string name, Type type, T defaultValue,
            EventHandler<PropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true)
        {
            return new PropertyData(name, type, defaultValue, propertyChangedEventHandler, includeInSerialization);
        }

        /// <summary>
        /// The stored value, else the registered default, as T (null reads as default(T)).
        /// </summary>
        protected T GetValue<T>(Catel.Data.PropertyData property)
        {
            object value = GetValueObject(property);
            if (value is T)
            {
                return (T)value;
            }
            if (value == null)
            {
                return default(T);
            }
            object converted;
            if (ValueConversion.TryConvert(value, typeof(T), out converted) && converted is T)
            {
                return (T)converted;
            }
            throw new InvalidCastException(string.Format("Property '{0}' holds a {1}, which cannot be read as {2}.",
                property.Name, value.GetType().FullName, typeof(T).FullName));
        }

        /// <summary>
        /// Stores the value (converted to the declared type) in this instance and raises
        /// PropertyChanged when it differs from the previous one. Safe from any thread.
        /// </summary>
        protected void SetValue(Catel.Data.PropertyData property, object value)
        {
            SetValueCore(property, value, false);
        }

        /// <summary>
        /// A new instance of the same runtime type holding copies of the stored values, with no
        /// PropertyChanged subscribers. Values are copied as stored, not through the setters.
        /// </summary>
        public object Clone()
        {
            ModelBase copy = (ModelBase)MemberwiseClone();
            copy.PropertyChanged = null;
            copy._sync = new object();
            lock (_sync)
            {
                copy._values = new Dictionary<Catel.Data.PropertyData, object>(_values);
            }
            copy.OnCloned();
            return copy;
        }

        /// <summary>
        /// Writes the stored values registered with includeInSerialization true.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");
            KeyValuePair<Catel.Data.PropertyData, object>[] values;
            lock (_sync)
            {
                values = new KeyValuePair<Catel.Data.PropertyData, object>[_values.Count];
                ((ICollection<KeyValuePair<Catel.Data.PropertyData, object>>)_values).CopyTo(values, 0);
            }
            foreach (KeyValuePair<Catel.Data.PropertyData, object> pair in values)
            {
                if (pair.Key.IncludeInSerialization)
                {
                    info.AddValue(pair.Key.Name, pair.Value);
                }
            }
        }

        #region Internals shared with ViewModelBase

        internal object GetValueObject(Catel.Data.PropertyData property)
        {
            if (property == null) throw new ArgumentNullException("property");
            lock (_sync)
            {
                object value;
                if (_values.TryGetValue(property, out value))
                {
                    return value;
                }
            }
            return property.DefaultValue;
        }

        /// <summary>
        /// Stores, notifies, then lets a subclass react (ViewModelBase maps to its model there).
        /// fromModel is true when the value is being copied from a model by the mapping.
        /// </summary>
        internal void SetValueCore(Catel.Data.PropertyData property, object value, bool fromModel)
        {
            if (property == null) throw new ArgumentNullException("property");
            value = ValueConversion.ConvertOrThrow(value, property.Type, property.Name);

            object oldValue;
            lock (_sync)
            {
                if (!_values.TryGetValue(property, out oldValue))
                {
                    oldValue = property.DefaultValue;
                }
                _values[property] = value;
            }

            bool changed = !Equals(oldValue, value);
            if (changed)
            {
                RaisePropertyChanged(property);
            }
            OnValueStored(property, oldValue, value, changed, fromModel);
        }

        internal virtual void OnValueStored(Catel.Data.PropertyData property, object oldValue, object newValue, bool changed, bool fromModel)
        {
        }

        internal virtual void OnCloned()
        {
        }

        /// <summary>
        /// Name -> PropertyData for the registered properties of a runtime type; a property
        /// declared in a subclass hides a base one of the same name.
        /// </summary>
        internal static Dictionary<string, Catel.Data.PropertyData> GetRegisteredProperties(Type type)
        {
            return s_propertiesByType.GetOrAdd(type, t =>
            {
                Dictionary<string, Catel.Data.PropertyData> result = new Dictionary<string, Catel.Data.PropertyData>(StringComparer.Ordinal);
                for (Type current = t; current != null && current != typeof(object); current = current.BaseType)
                {
                    foreach (FieldInfo field in current.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!typeof(Catel.Data.PropertyData).IsAssignableFrom(field.FieldType))
                        {
                            continue;
                        }
                        Catel.Data.PropertyData data = field.GetValue(null) as Catel.Data.PropertyData;
                        if (data != null && !result.ContainsKey(data.Name))
                        {
                            result.Add(data.Name, data);
                        }
                    }
                }
                return result;
            });
        }

        #endregion

        private void RaisePropertyChanged(Catel.Data.PropertyData property)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(property.Name);
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
            if (property.PropertyChangedEventHandler != null)
            {
                property.PropertyChangedEventHandler(this, args);
            }
        }
    }
}
