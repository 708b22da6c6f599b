using System;
using System.IO;
using System.Runtime.CompilerServices;
using Catel.IoC;
using Catel.Messaging;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// Tests that share the program's process-wide state (language context, settings, the
    /// library's per-user store) run one after another.
    /// </summary>
    [CollectionDefinition("Program state", DisableParallelization = true)]
    public class ProgramStateCollection
    {
    }

    internal static class TestSetup
    {
        /// <summary>
        /// The library keeps its users and jobs under the user's local application data; the tests
        /// get a folder of their own (on Linux that folder comes from XDG_DATA_HOME).
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "RalleVanTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        /// <summary>
        /// Runs act and returns what probe read when the message with this tag arrived (the
        /// dialog windows close on these messages, and their callers read the model after that).
        /// </summary>
        internal static TResult OnMessage<TPayload, TResult>(string tag, Func<TPayload, TResult> probe, Action act)
        {
            TResult seen = default(TResult);
            Action<TPayload> handler = payload => seen = probe(payload);
            IMessageMediator mediator = ServiceLocator.Default.ResolveType<IMessageMediator>();
            mediator.Register<TPayload>(handler.Target, handler, tag);
            act();
            mediator.Unregister<TPayload>(handler.Target, handler, tag);
            return seen;
        }
    }
}
