// Stand-in for Catel (Catel.Messaging.IMessageMediator): the message bus the program's windows,
// view models and models talk through (payload type + string tag).
using System;

namespace Catel.Messaging
{
    /// <summary>
    /// A message reaches every handler registered for exactly its type T and an equal tag.
    /// </summary>
    public interface IMessageMediator
    {
        /// <summary>
        /// Registers handler for messages of type T with this tag; recipient is the object the
        /// registration belongs to (held weakly when handler is one of its methods).
        /// </summary>
        bool Register<T>(object recipient, Action<T> handler, object tag = null);

        /// <summary>
        /// Removes the registrations of this recipient with an equal handler (same method and
        /// target) for T and this tag. True when one was removed.
        /// </summary>
        bool Unregister<T>(object recipient, Action<T> handler, object tag = null);

        /// <summary>
        /// Calls the matching handlers synchronously on the calling thread. True when at least one
        /// handler ran.
        /// </summary>
        bool SendMessage<T>(T message, object tag = null);
    }
}
