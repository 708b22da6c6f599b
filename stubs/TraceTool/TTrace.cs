// Stand-in for TraceTool (TraceTool.TTrace and its trace nodes): the program's logging calls
// TTrace.Debug/Warning/Error.Send(...) and TTrace.Debug.SendXml(...). Output goes to
// System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace TraceTool
{
    /// <summary>
    /// The three trace channels. Usable from any thread, before anything else is initialised.
    /// </summary>
    public static class TTrace
    {
        private static readonly TraceNode s_debug = new TraceNode("Debug");
        private static readonly TraceNode s_warning = new TraceNode("Warning");
        private static readonly TraceNode s_error = new TraceNode("Error");

        public static TraceNode Debug
        {
            get { return s_debug; }
        }

        public static TraceNode Warning
        {
            get { return s_warning; }
        }

        public static TraceNode Error
        {
            get { return s_error; }
        }
    }

    /// <summary>
    /// One channel. Each call writes one entry to System.Diagnostics.Trace:
    /// "time [thread] Level: left | right". Thread-safe; never throws.
    /// </summary>
    public sealed class TraceNode
    {
        private readonly string _level;

        internal TraceNode(string level)
        {
            _level = level;
        }

        /// <summary>
        /// Writes a message.
        /// </summary>
        public void Send(string leftMsg)
        {
            Write(leftMsg, null);
        }

        /// <summary>
        /// Writes a message with a second column (shown after it, not used as a format argument).
        /// </summary>
        public void Send(string leftMsg, string rightMsg)
        {
            Write(leftMsg, rightMsg ?? string.Empty);
        }

        /// <summary>
        /// Writes a title followed by an XML text on the next lines.
        /// </summary>
        public void SendXml(string leftMsg, string xml)
        {
            Write(leftMsg, null, xml);
        }

        private void Write(string leftMsg, string rightMsg, string body = null)
        {
            try
            {
                string entry = string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff} [{1}] {2}: {3}",
                    DateTime.Now, Thread.CurrentThread.ManagedThreadId, _level, leftMsg);
                if (rightMsg != null)
                {
                    entry += " | " + rightMsg;
                }
                if (body != null)
                {
                    entry += Environment.NewLine + body;
                }
                // Trace writes under its global lock (Trace.UseGlobalLock), so entries from
                // different threads do not interleave.
                Trace.WriteLine(entry);
            }
            catch (Exception)
            {
                // Logging must never disturb the caller (it is used inside catch blocks and from
                // library callback threads); an entry that cannot be written is dropped.
            }
        }
    }
}
