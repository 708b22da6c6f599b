// Stand-in for Catel (Catel.Messaging.MessageMediator): the IMessageMediator that
// ServiceLocator.Default holds. Names no WPF type.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Catel.Messaging
{
    /// <summary>
    /// Delivers a message to the handlers registered for exactly its type T and a tag equal to the
    /// sent one (strings compare by value; null matches null), synchronously on the sender's
    /// thread and before SendMessage returns. Thread-safe. A handler that is a method of its
    /// recipient (as every handler in the program is) is held weakly: a collected recipient is
    /// dropped. An exception thrown by one handler is traced and does not stop delivery to the
    /// others.
    /// </summary>
    public class MessageMediator : IMessageMediator
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Key, List<Registration>> _registrations = new Dictionary<Key, List<Registration>>();

        public bool Register<T>(object recipient, Action<T> handler, object tag = null)
        {
            Registration registration = new Registration(recipient, handler);

            lock (_sync)
            {
                Key key = new Key(typeof(T), tag);
                List<Registration> list;
                if (!_registrations.TryGetValue(key, out list))
                {
                    list = new List<Registration>();
                    _registrations.Add(key, list);
                }
                list.RemoveAll(r => !r.IsAlive);
                list.Add(registration);
            }
            return true;
        }

        public bool Unregister<T>(object recipient, Action<T> handler, object tag = null)
        {
            lock (_sync)
            {
                Key key = new Key(typeof(T), tag);
                List<Registration> list;
                if (!_registrations.TryGetValue(key, out list))
                {
                    return false;
                }
                int removed = list.RemoveAll(r => !r.IsAlive || r.Matches(recipient, handler));
                if (list.Count == 0)
                {
                    _registrations.Remove(key);
                }
                return removed > 0;
            }
        }

        public bool SendMessage<T>(T message, object tag = null)
        {
            Registration[] targets;
            lock (_sync)
            {
                Key key = new Key(typeof(T), tag);
                List<Registration> list;
                if (!_registrations.TryGetValue(key, out list))
                {
                    return false;
                }
                list.RemoveAll(r => !r.IsAlive);
                if (list.Count == 0)
                {
                    _registrations.Remove(key);
                    return false;
                }
                targets = list.ToArray();
            }

            bool delivered = false;
            foreach (Registration registration in targets)
            {
                Action<T> handler = registration.CreateHandler<T>();
                if (handler == null)
                {
                    continue;
                }
                delivered = true;
                try
                {
                    handler(message);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("MessageMediator: handler {0}.{1} for {2} message (tag '{3}') threw: {4}",
                        registration.Method.DeclaringType.Name, registration.Method.Name, typeof(T).Name, tag, ex);
                }
            }
            return delivered;
        }

        /// <summary>
        /// Message type plus tag; tags compare with Equals, so equal strings built at run time
        /// ("S" + path) match.
        /// </summary>
        private struct Key : IEquatable<Key>
        {
            private readonly Type _type;
            private readonly object _tag;

            public Key(Type type, object tag)
            {
                _type = type;
                _tag = tag;
            }

            public bool Equals(Key other)
            {
                return _type == other._type && Equals(_tag, other._tag);
            }

            public override bool Equals(object obj)
            {
                return obj is Key && Equals((Key)obj);
            }

            public override int GetHashCode()
            {
                return _type.GetHashCode() ^ (_tag == null ? 0 : _tag.GetHashCode());
            }
        }

        /// <summary>
        /// One registration. A handler that is a method of the recipient is kept as a weak
        /// reference to the recipient plus the method; any other handler (a lambda, a static
        /// method, no recipient) is kept as it is, with its recipient.
        /// </summary>
        private sealed class Registration
        {
            private readonly WeakReference _weakRecipient;
            private readonly object _recipient;
            private readonly Delegate _handler;

            public Registration(object recipient, Delegate handler)
            {
                Method = handler.Method;
                if (recipient != null && ReferenceEquals(handler.Target, recipient))
                {
                    _weakRecipient = new WeakReference(recipient);
                }
                else
                {
                    _recipient = recipient;
                    _handler = handler;
                }
            }

            public MethodInfo Method { get; private set; }

            public bool IsAlive
            {
                get { return _weakRecipient == null || _weakRecipient.IsAlive; }
            }

            public bool Matches(object recipient, Delegate handler)
            {
                if (_weakRecipient == null)
                {
                    return ReferenceEquals(_recipient, recipient) && Equals(_handler, handler);
                }
                return Method.Equals(handler.Method) && ReferenceEquals(handler.Target, recipient)
                    && ReferenceEquals(_weakRecipient.Target, recipient);
            }

            /// <summary>
            /// A delegate for the live recipient, or null when it has been collected.
            /// </summary>
            public Action<T> CreateHandler<T>()
            {
                if (_weakRecipient == null)
                {
                    return (Action<T>)_handler;
                }
                object recipient = _weakRecipient.Target;
                return recipient == null ? null : (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), recipient, Method);
            }
        }
    }
}
