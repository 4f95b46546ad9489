using Logging.Models;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Logging
{
    /// <summary>
    /// Handler for log events, which takes only the event arguments.
    /// </summary>
    public delegate void LogEventHandler(EventArgs args);

    /// <summary>
    /// Opens and ends spans on every TextWriterTraceListenerBase in Trace.Listeners, keeps the
    /// current span wrapper and writes messages through it.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Holds the current span wrapper, which messages are written to and new spans nest under.
        /// </summary>
        public static LogContextProvider ContextProvider { get; set; } = new SimpleLogContextProvider();

        /// <summary>
        /// Starts a new trace, one root span per listener, and makes it current. The wrapper that was
        /// current becomes current again when this one ends.
        /// </summary>
        public static LogSpanWrapper StartRootSpan(string spanName, IEnumerable<KeyValuePair<string, object?>>? spanAttributes = null, TraceLevel spanLevel = TraceLevel.Verbose, DateTime? startTime = null)
        {
            var spanWrapper = new LogSpanWrapper()
            {
                Spans = Trace.Listeners.OfType<TextWriterTraceListenerBase>().Select(query => query.StartRootSpan(spanName, spanAttributes, spanLevel, startTime)).ToList(),
                Parent = Log.ContextProvider.GetCurrentSpanWrapper(),
                SpanLevel = spanLevel,
            };

            Log.ContextProvider.SetCurrentSpanWrapper(spanWrapper);

            return spanWrapper;
        }

        /// <summary>
        /// Starts a child of each span of the current wrapper and makes it current; without a current
        /// wrapper a root span is started instead.
        /// </summary>
        public static LogSpanWrapper StartSpan(string spanName, IEnumerable<KeyValuePair<string, object?>>? spanAttributes = null, TraceLevel spanLevel = TraceLevel.Verbose, DateTime? startTime = null)
        {
            var parent = Log.ContextProvider.GetCurrentSpanWrapper();

            if (parent == null)
                return Log.StartRootSpan(spanName, spanAttributes, spanLevel, startTime);

            var spanWrapper = new LogSpanWrapper()
            {
                Spans = parent.Spans.Select(query => query.StartSpan(spanName, spanAttributes ?? Enumerable.Empty<KeyValuePair<string, object?>>(), startTime)).ToList(),
                Parent = parent,
                SpanLevel = spanLevel,
            };

            Log.ContextProvider.SetCurrentSpanWrapper(spanWrapper);

            return spanWrapper;
        }

        /// <summary>
        /// Ends each span of the wrapper; when it is the current one, its parent becomes current.
        /// </summary>
        public static void EndSpan(LogSpanWrapper spanWrapper)
        {
            foreach (var span in spanWrapper.Spans)
                span.Dispose();

            if (Log.ContextProvider.GetCurrentSpanWrapper() == spanWrapper)
                Log.ContextProvider.SetCurrentSpanWrapper(spanWrapper.Parent);
        }

        /// <summary>
        /// Writes the message once: to the spans of the current wrapper, or, when there is none,
        /// through Trace as a LogMessage. The route defaults to "File->Member" of the caller. It
        /// never throws, since listeners call it when their own setup fails.
        /// </summary>
        public static void WriteLine(TraceLevel traceLevel, string message, string? route = null, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
        {
            try
            {
                var logMessage = new LogMessage()
                {
                    Level = traceLevel,
                    Date = DateTime.Now,
                    Route = route ?? $"{Path.GetFileNameWithoutExtension(callerFilePath)}->{callerMemberName}",
                    Message = message,
                };

                var spanWrapper = Log.ContextProvider.GetCurrentSpanWrapper();

                if (spanWrapper != null && spanWrapper.Spans.Any())
                {
                    foreach (var span in spanWrapper.Spans)
                        span.WriteMessage(message, traceLevel, logMessage.Date, logMessage.Route);
                }
                else
                {
                    // The object overload is used because the listeners only take LogMessage objects.
                    Trace.Write(logMessage, traceLevel.ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes each listener export what it holds; a listener that cannot is skipped.
        /// </summary>
        public static void ForceFlush()
        {
            foreach (var listener in Trace.Listeners.OfType<TextWriterTraceListenerBase>().ToList())
            {
                try
                {
                    listener.ForceFlush();
                }
                catch (Exception)
                {
                }
            }

            Trace.Flush();
        }
    }
}
