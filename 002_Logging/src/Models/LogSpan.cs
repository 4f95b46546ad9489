/*
 * Defines the span type each listener provides. StartSpan creates a child linked through Parent.
 * WriteMessage records a message on the span. SetError takes an error code and message, and the
 * class has ErrorCode and ErrorMessage properties to hold them. Log.EndSpan calls Dispose to end
 * the span. Log and LogSpanWrapper call these members on each span they hold, one per listener.
 * The nested SpanAttribute constants are attribute keys that callers can put in span attribute
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Logging.Models
{
    public abstract class LogSpan : IDisposable
    {
        public abstract LogSpan StartSpan(string spanName, IEnumerable<KeyValuePair<string, object?>> spanAttributes, DateTime? startTime = null);

        public abstract void SetSpanAttributes(IEnumerable<KeyValuePair<string, object?>> spanAttributes);

        public abstract void SetSpanAttribute(string key, string value);

        public abstract void SetError(int? errorCode, string errorMessage);

        public abstract void WriteMessage(string message, TraceLevel traceLevel, DateTime dateTime, string? route = null);

        public abstract void Dispose();

        public string? Name { get; set; }

        public int? ErrorCode { get; set; }

        public string? ErrorMessage { get; set; }

        public LogSpan? Parent { get; set; }

        public static class SpanAttribute
        {
            public const string ApplicationID = "application_id";

            public const string ExternalCode = "external_code";

            public const string ExternalShortOrderID = "external_short_order_id";

            public const string KioskID = "kiosk_id";

            public const string LocalAppID = "local_app_id";

            public const string StoreID = "store_id";

            public const string TransactionID = "transaction_id";
        }
    }
}
