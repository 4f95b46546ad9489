/*
 * Base for the trace listeners Log works with: Log calls StartRootSpan on each one in
 * Trace.Listeners to open a trace, and ForceFlush to export buffered data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Logging.Models;

namespace Logging
{
    public abstract class TextWriterTraceListenerBase : TextWriterTraceListener
    {
        public abstract LogSpan StartRootSpan(string spanName, IEnumerable<KeyValuePair<string, object?>>? spanAttributes = null, TraceLevel spanLevel = TraceLevel.Verbose, DateTime? startTime = null);

        public abstract void ForceFlush();

        public TextWriterTraceListenerBase()
            : base()
        {
        }

        public TextWriterTraceListenerBase(TextWriter writer, string name)
            : base(writer, name)
        {
        }
    }
}
