// Stand-in for Catel (Catel.IoC.ServiceLocator): the process-wide locator. The program registers
// nothing itself, so Default comes holding one IMessageMediator, one IUIVisualizerService and one
// IPleaseWaitService. Names no WPF type: the two UI services are built by separate factory
// methods, only when first resolved, so resolving the mediator never loads WPF.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Catel.Messaging;
using Catel.MVVM.Services;

namespace Catel.IoC
{
    /// <summary>
    /// Singleton services by interface type. ResolveType returns the same instance on every call,
    /// from any thread. (ViewModelBase.ServiceLocator and GetService use Default too.)
    /// </summary>
    public class ServiceLocator : IServiceLocator
    {
        private static readonly ServiceLocator s_default = CreateDefault();

        private readonly object _sync = new object();
        private readonly Dictionary<Type, Lazy<object>> _services = new Dictionary<Type, Lazy<object>>();

        private ServiceLocator()
        {
        }

        /// <summary>
        /// The locator every part of the program shares.
        /// </summary>
        public static ServiceLocator Default
        {
            get { return s_default; }
        }

        /// <summary>
        /// The single instance registered for T; created on first use (thread-safe).
        /// </summary>
        public T ResolveType<T>()
        {
            Lazy<object> entry;
            lock (_sync)
            {
                _services.TryGetValue(typeof(T), out entry);
            }
            if (entry == null)
            {
                throw new InvalidOperationException("No service is registered for " + typeof(T).FullName + ".");
            }
            return (T)entry.Value;
        }

        private void Register(Type serviceType, Func<object> factory)
        {
            lock (_sync)
            {
                _services[serviceType] = new Lazy<object>(factory, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
            }
        }

        private static ServiceLocator CreateDefault()
        {
            ServiceLocator locator = new ServiceLocator();
            locator.Register(typeof(IMessageMediator), CreateMessageMediator);
            locator.Register(typeof(IUIVisualizerService), CreateUIVisualizerService);
            locator.Register(typeof(IPleaseWaitService), CreatePleaseWaitService);
            return locator;
        }

        private static object CreateMessageMediator()
        {
            return new MessageMediator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object CreateUIVisualizerService()
        {
            return new UIVisualizerService();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object CreatePleaseWaitService()
        {
            return new PleaseWaitService();
        }
    }
}
