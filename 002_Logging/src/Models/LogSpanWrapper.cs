/*
 * Groups the spans that one Log.StartRootSpan or Log.StartSpan call opened, one per listener, and
 * keeps the wrapper that was current before it as Parent. Each setter forwards the call to every
 * span in the group. Disposing the wrapper runs Log.EndSpan, so a using block ends the spans and
 * makes the parent current again.
 */
using OpenTelemetry.Trace;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Logging.Models
{
    public class LogSpanWrapper : IDisposable
    {
        public enum SpanContextType
        {
            OpenTelemetry = 1,
        }

        internal List<LogSpan> Spans { get; set; }

        internal LogSpanWrapper? Parent { get; set; }

        internal TraceLevel SpanLevel { get; set; }

        public void SetSpanAttributes(IEnumerable<KeyValuePair<string, object?>> spanAttributes)
        {
            foreach (var query in this.Spans)
                query.SetSpanAttributes(spanAttributes);
        }

        public void SetSpanAttribute(string key, string value)
        {
            foreach (var query in this.Spans)
                query.SetSpanAttribute(key, value);
        }

        public void SetError(int? errorCode, string errorMessage)
        {
            foreach (var query in this.Spans)
                query.SetError(errorCode, errorMessage);
        }

        /// <summary>
        /// Builds a W3C traceparent value from the first OpenTelemetry span: version 00, trace id,
        /// span id, then 01 when the Recorded flag is set and 00 when it is not, e.g. 00-&lt;32
        /// hex&gt;-&lt;16 hex&gt;-01. Returns null when there is no such span or it has no
        /// telemetry span.
        /// </summary>
        public string? GetSpanContext(SpanContextType spanContextType)
        {
            if (spanContextType == SpanContextType.OpenTelemetry)
            {
                var openTelemetrySpan = this.Spans.FirstOrDefault(query => query is OpenTelemetryTraceListener.OpenTelemetrySpan) as OpenTelemetryTraceListener.OpenTelemetrySpan;

                if (openTelemetrySpan == null || openTelemetrySpan.TelemetrySpan?.Context == null)
                    return null;

                var traceId = openTelemetrySpan.TelemetrySpan.Context.TraceId.ToHexString();
                var spanId = openTelemetrySpan.TelemetrySpan.Context.SpanId.ToHexString();
                var traceFlags = ((openTelemetrySpan.TelemetrySpan.Context.TraceFlags & ActivityTraceFlags.Recorded) != 0) ? "01" : "00";

                return $"00-{traceId}-{spanId}-{traceFlags}";
            }

            return null;
        }

        public void Dispose()
        {
            Log.EndSpan(this);
        }
    }
}
