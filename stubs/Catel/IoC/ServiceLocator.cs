// Stand-in for Catel (Catel.IoC.ServiceLocator): the process-wide locator. The program registers
// nothing itself, so Default comes holding one IMessageMediator, one IUIVisualizerService and one
// IPleaseWaitService. Names no WPF type: each service is made by its own lambda, compiled only
// when that service is first resolved, so resolving the mediator never loads WPF.
using System;
using System.Collections.Generic;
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
        private static readonly ServiceLocator s_default = new ServiceLocator();

        // Filled here and only read afterwards, so lookups need no lock; Lazy makes each service
        // once even when first resolved by two threads at a time.
        private readonly Dictionary<Type, Lazy<object>> _services = new Dictionary<Type, Lazy<object>>
        {
            { typeof(IMessageMediator), new Lazy<object>(() => new MessageMediator()) },
            { typeof(IUIVisualizerService), new Lazy<object>(() => new UIVisualizerService()) },
            { typeof(IPleaseWaitService), new Lazy<object>(() => new PleaseWaitService()) },
        };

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
            if (!_services.TryGetValue(typeof(T), out entry))
            {
                throw new InvalidOperationException("No service is registered for " + typeof(T).FullName + ".");
            }
            return (T)entry.Value;
        }
    }
}
