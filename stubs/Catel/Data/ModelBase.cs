// Stand-in for Catel (Catel.Data.ModelBase): base class of the program's models (and, through
// ViewModelBase, of its view models). Registered properties, per-instance storage keyed by
// PropertyData, defaults, change notification, Clone and the serialization constructor.
// Names no WPF type, so models run without WPF (tests on Linux).
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    public abstract class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// The type RegisterProperty returns. Being nested here, the name PropertyData inside every
        /// model and view model finds this type before any imported namespace, so files that also
        /// import System.Management (which has its own PropertyData) still compile.
        /// </summary>
        public sealed class PropertyData : Catel.Data.PropertyData
        {
            internal PropertyData(string name, Type type, object defaultValue)
                : base(name, type, defaultValue)
            {
            }
        }

        private object _sync = new object();
        private Dictionary<Catel.Data.PropertyData, object> _values = new Dictionary<Catel.Data.PropertyData, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected ModelBase()
        {
        }

        /// <summary>
        /// The program's models chain to this constructor, but nothing in the program serializes a
        /// model, so it starts with the registered defaults like the parameterless one.
        /// </summary>
        protected ModelBase(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Validation does not exist in this stand-in, so this flag only records the request; the
        /// program sets it to true at startup.
        /// </summary>
        public static bool SuspendValidationForAllModels { get; set; }

        /// <summary>
        /// Registers a property. defaultValue null on a value type means default(type); a number
        /// of another numeric type is converted to <paramref name="type"/>.
        /// The last two parameters are there for the program's five-argument call, which passes
        /// no handler and false; nothing in the program serializes, so neither has an effect.
        /// </summary>
        protected static PropertyData RegisterProperty(string name, Type type, object defaultValue = null,
            EventHandler<PropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true)
        {
            return new PropertyData(name, type, defaultValue);
        }

        /// <summary>
        /// Same as the non-generic overload; T may differ from <paramref name="type"/> (an Int32
        /// default for a UInt32 property), the default is converted to <paramref name="type"/>.
        /// </summary>
        protected static PropertyData RegisterProperty<T>(string name, Type type, T defaultValue,
            EventHandler<PropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true)
        {
            return new PropertyData(name, type, defaultValue);
        }

        /// <summary>
        /// The stored value, else the registered default, as T (null reads as default(T)).
        /// </summary>
        protected T GetValue<T>(Catel.Data.PropertyData property)
        {
            object value = GetValueObject(property);
            return value == null ? default(T) : (T)value;
        }

        /// <summary>
        /// Stores the value in this instance and raises PropertyChanged when it differs from the
        /// previous one. Safe from any thread.
        /// </summary>
        protected void SetValue(Catel.Data.PropertyData property, object value)
        {
            SetValueCore(property, value, false);
        }

        /// <summary>
        /// A new instance of the same runtime type holding copies of the stored values, with no
        /// PropertyChanged subscribers. Values are copied as stored, not through the setters.
        /// Meant for models (the program clones FolderModel only): a view model's copy would share
        /// the original's model subscriptions.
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
            return copy;
        }

        #region Internals shared with ViewModelBase

        internal object GetValueObject(Catel.Data.PropertyData property)
        {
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
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(property.Name));
                }
            }
            OnValueStored(property, value, changed, fromModel);
        }

        internal virtual void OnValueStored(Catel.Data.PropertyData property, object newValue, bool changed, bool fromModel)
        {
        }

        #endregion
    }
}
