// Stand-in for Catel (Catel.MVVM.ViewModelBase): base class of the program's view models.
// Shares ModelBase's registered-property storage and adds the [Model]/[ViewModelToModel]
// mapping, Title, GetService<T>, the ServiceLocator property and ParentViewModel.
// Names no WPF type: view models are built on worker threads and in tests on Linux.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using Catel.Data;

namespace Catel.MVVM
{
    /// <summary>
    /// View model base. Mapping rules, per instance:
    /// - a [Model] property that is null leaves every mapped property as plain view-model storage;
    /// - assigning the [Model] property (through SetValue, so a private setter is enough) copies
    ///   the model's values into the mapped properties and follows the model's PropertyChanged;
    /// - setting a mapped property writes the value at once through the model's public setter;
    /// - a mapped name the model does not have is held in the view model only.
    /// </summary>
    public abstract class ViewModelBase : ModelBase, IViewModel
    {
        private static readonly ConcurrentDictionary<Type, MappingInfo> s_mappingByType = new ConcurrentDictionary<Type, MappingInfo>();
        private static readonly ConcurrentDictionary<KeyValuePair<Type, string>, PropertyInfo> s_modelProperties =
            new ConcurrentDictionary<KeyValuePair<Type, string>, PropertyInfo>();

        private readonly object _mappingSync = new object();
        private readonly Dictionary<ModelSlot, Subscription> _subscriptions = new Dictionary<ModelSlot, Subscription>();
        private volatile IViewModel _parentViewModel;
        private bool _initialized;
        private bool _closed;

        /// <summary>
        /// The program passes (true, false, false), described in its comments as "no constructor
        /// logic used, no dependency resolver used, no throw on null", or
        /// skipInvalidViewModelCheck: true. This stand-in has no constructor logic, resolver or
        /// validity check to switch, so the flags change nothing; the mapping is always active.
        /// </summary>
        protected ViewModelBase(bool noConstructorLogic = true, bool noDependencyResolver = false, bool noThrowOnNull = false,
            bool skipInvalidViewModelCheck = false)
        {
        }

        /// <summary>
        /// Title of the view model; the type name unless a subclass overrides it.
        /// </summary>
        public virtual string Title
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// View model of the nearest enclosing Catel UserControl; set by that control.
        /// </summary>
        public IViewModel ParentViewModel
        {
            get { return _parentViewModel; }
            internal set { _parentViewModel = value; }
        }

        /// <summary>
        /// Initializes the view model once, when its view is loaded (UserControl calls this on Loaded).
        /// </summary>
        public void InitializeViewModel()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            Initialize();
        }

        /// <summary>
        /// Runs once when the view of the view model is loaded.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Closes the view model once, when its view is gone (UserControl calls this on Unloaded).
        /// </summary>
        public void CloseViewModel()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            Close();
        }

        /// <summary>
        /// Runs once when the view model is closed; a subclass lets go of what it holds here.
        /// </summary>
        protected virtual void Close()
        {
        }

        /// <summary>
        /// The process-wide service locator (Catel.IoC.ServiceLocator.Default).
        /// </summary>
        protected Catel.IoC.ServiceLocator ServiceLocator
        {
            get { return Catel.IoC.ServiceLocator.Default; }
        }

        /// <summary>
        /// Resolves a service from ServiceLocator.Default; safe from any thread.
        /// </summary>
        protected T GetService<T>()
        {
            return Catel.IoC.ServiceLocator.Default.ResolveType<T>();
        }

        #region Mapping

        internal override void OnValueStored(Catel.Data.PropertyData property, object newValue, bool changed, bool fromModel)
        {
            MappingInfo info = GetMappingInfo(GetType());

            ModelSlot slot;
            if (info.ModelSlots.TryGetValue(property, out slot))
            {
                if (changed)
                {
                    AttachModel(slot, newValue);
                }
                return;
            }

            Mapping mapping;
            if (!fromModel && info.Mappings.TryGetValue(property, out mapping))
            {
                object model = GetValueObject(mapping.Slot.Property);
                if (model != null)
                {
                    WriteToModel(model, mapping, newValue);
                }
            }
        }

        /// <summary>
        /// Follows the new model's PropertyChanged (instead of the old one's) and copies its mapped
        /// values into this view model. A null model keeps the current view-model values.
        /// </summary>
        private void AttachModel(ModelSlot slot, object model)
        {
            lock (_mappingSync)
            {
                Subscription old;
                if (_subscriptions.TryGetValue(slot, out old))
                {
                    old.Source.PropertyChanged -= old.Handler;
                    _subscriptions.Remove(slot);
                }
                INotifyPropertyChanged notifying = model as INotifyPropertyChanged;
                if (notifying != null)
                {
                    Subscription subscription = new Subscription(notifying, (s, e) => OnModelPropertyChanged(slot, s, e));
                    notifying.PropertyChanged += subscription.Handler;
                    _subscriptions[slot] = subscription;
                }
            }

            if (model != null)
            {
                foreach (Mapping mapping in slot.Mappings)
                {
                    CopyFromModel(model, mapping);
                }
            }
        }

        private void OnModelPropertyChanged(ModelSlot slot, object sender, PropertyChangedEventArgs e)
        {
            // Only the model currently held in the slot counts (a late event from a replaced
            // model is ignored).
            object model = GetValueObject(slot.Property);
            if (model == null || !ReferenceEquals(model, sender))
            {
                return;
            }
            foreach (Mapping mapping in slot.Mappings)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || string.Equals(e.PropertyName, mapping.ModelPropertyName, StringComparison.Ordinal))
                {
                    CopyFromModel(model, mapping);
                }
            }
        }

        /// <summary>
        /// Copies the model's value into the view-model property (the program maps properties of
        /// the same type on both sides); a model without that property is left alone.
        /// </summary>
        private void CopyFromModel(object model, Mapping mapping)
        {
            PropertyInfo property = FindModelProperty(model.GetType(), mapping.ModelPropertyName);
            if (property == null || property.GetGetMethod() == null)
            {
                return;
            }
            // fromModel: stored and notified on the view model, but not written back.
            SetValueCore(mapping.ViewModelProperty, property.GetValue(model), true);
        }

        /// <summary>
        /// Sets the model's property through its public setter; an exception from that setter
        /// reaches the caller as thrown.
        /// </summary>
        private void WriteToModel(object model, Mapping mapping, object value)
        {
            PropertyInfo property = FindModelProperty(model.GetType(), mapping.ModelPropertyName);
            if (property == null || property.GetSetMethod() == null)
            {
                return;
            }
            property.SetValue(model, value, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// The public instance property of that name on the model's runtime type (the most derived
        /// one when a subclass hides a base property), or null.
        /// </summary>
        private static PropertyInfo FindModelProperty(Type modelType, string name)
        {
            return s_modelProperties.GetOrAdd(new KeyValuePair<Type, string>(modelType, name), key =>
            {
                for (Type current = key.Key; current != null; current = current.BaseType)
                {
                    PropertyInfo found = current.GetProperty(key.Value,
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            });
        }

        private static MappingInfo GetMappingInfo(Type viewModelType)
        {
            return s_mappingByType.GetOrAdd(viewModelType, t => new MappingInfo(t));
        }

        private sealed class Subscription
        {
            public Subscription(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
            {
                Source = source;
                Handler = handler;
            }

            public INotifyPropertyChanged Source { get; private set; }
            public PropertyChangedEventHandler Handler { get; private set; }
        }

        private sealed class ModelSlot
        {
            public ModelSlot(Catel.Data.PropertyData property)
            {
                Property = property;
                Mappings = new List<Mapping>();
            }

            public Catel.Data.PropertyData Property { get; private set; }
            public List<Mapping> Mappings { get; private set; }
        }

        private sealed class Mapping
        {
            public Mapping(Catel.Data.PropertyData viewModelProperty, ModelSlot slot, string modelPropertyName)
            {
                ViewModelProperty = viewModelProperty;
                Slot = slot;
                ModelPropertyName = modelPropertyName;
            }

            public Catel.Data.PropertyData ViewModelProperty { get; private set; }
            public ModelSlot Slot { get; private set; }
            public string ModelPropertyName { get; private set; }
        }

        /// <summary>
        /// The [Model] and [ViewModelToModel] properties of one view-model type, matched to their
        /// registered PropertyData by name.
        /// </summary>
        private sealed class MappingInfo
        {
            public MappingInfo(Type viewModelType)
            {
                ModelSlots = new Dictionary<Catel.Data.PropertyData, ModelSlot>();
                Mappings = new Dictionary<Catel.Data.PropertyData, Mapping>();

                Dictionary<string, Catel.Data.PropertyData> registered = GetRegisteredProperties(viewModelType);
                PropertyInfo[] properties = viewModelType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Dictionary<string, ModelSlot> slotsByName = new Dictionary<string, ModelSlot>(StringComparer.Ordinal);

                foreach (PropertyInfo property in properties)
                {
                    Catel.Data.PropertyData data;
                    if (property.IsDefined(typeof(ModelAttribute), true) && registered.TryGetValue(property.Name, out data)
                        && !slotsByName.ContainsKey(property.Name))
                    {
                        ModelSlot slot = new ModelSlot(data);
                        slotsByName.Add(property.Name, slot);
                        ModelSlots.Add(data, slot);
                    }
                }

                foreach (PropertyInfo property in properties)
                {
                    ViewModelToModelAttribute attribute = (ViewModelToModelAttribute)Attribute.GetCustomAttribute(property, typeof(ViewModelToModelAttribute), true);
                    if (attribute == null)
                    {
                        continue;
                    }
                    Catel.Data.PropertyData data;
                    ModelSlot slot;
                    if (!registered.TryGetValue(property.Name, out data) || Mappings.ContainsKey(data)
                        || attribute.Model == null || !slotsByName.TryGetValue(attribute.Model, out slot))
                    {
                        Trace.TraceWarning("Catel mapping: {0}.{1} has no registered property or no [Model] property '{2}'.",
                            viewModelType.Name, property.Name, attribute.Model);
                        continue;
                    }
                    Mapping mapping = new Mapping(data, slot, property.Name);
                    slot.Mappings.Add(mapping);
                    Mappings.Add(data, mapping);
                }
            }

            public Dictionary<Catel.Data.PropertyData, ModelSlot> ModelSlots { get; private set; }
            public Dictionary<Catel.Data.PropertyData, Mapping> Mappings { get; private set; }

            /// <summary>
            /// Name -> PropertyData from the static PropertyData fields of the type and its bases
            /// (the registered name always equals the CLR property name); a property declared in a
            /// subclass hides a base one of the same name.
            /// </summary>
            private static Dictionary<string, Catel.Data.PropertyData> GetRegisteredProperties(Type type)
            {
                Dictionary<string, Catel.Data.PropertyData> result = new Dictionary<string, Catel.Data.PropertyData>(StringComparer.Ordinal);
                for (Type current = type; current != typeof(ViewModelBase); current = current.BaseType)
                {
                    foreach (FieldInfo field in current.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Catel.Data.PropertyData data = typeof(Catel.Data.PropertyData).IsAssignableFrom(field.FieldType)
                            ? (Catel.Data.PropertyData)field.GetValue(null) : null;
                        if (data != null && !result.ContainsKey(data.Name))
                        {
                            result.Add(data.Name, data);
                        }
                    }
                }
                return result;
            }
        }

        #endregion
    }
}
