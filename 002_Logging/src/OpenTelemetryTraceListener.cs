/*
 * Sends spans and log messages through OpenTelemetry OTLP exporters. The constructor parses a
 * comma-separated settings string and builds a shared resource, a logger that exports log records
 * and a tracer provider. If any of these steps throws, the listener removes itself from
 * Trace.Listeners. Log calls StartRootSpan here, then StartSpan, WriteMessage, SetError and
 * Dispose on the returned OpenTelemetrySpan objects, which reach the listener's Tracer and Logger.
 * A span whose telemetry span could not be created still accepts calls: attribute calls do nothing
 * and its messages go to the logger. Messages written while no span is current reach Write as
 * LogMessage objects.
 */
using Logging.Models;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry.Logs;

namespace Logging
{
    public class OpenTelemetryTraceListener : TextWriterTraceListenerBase
    {
        /// <summary>
        /// An OpenTelemetry span used as a LogSpan. TelemetrySpan stays null when starting it
        /// failed, and each method then skips the telemetry part.
        /// </summary>
        public class OpenTelemetrySpan : LogSpan
        {
            public TelemetrySpan TelemetrySpan { get; set; }

            private OpenTelemetryTraceListener TraceListener { get; set; }

            public OpenTelemetrySpan(OpenTelemetryTraceListener traceListener)
            {
                this.TraceListener = traceListener;
            }

            /// <summary>
            /// Starts a child under this span's TelemetrySpan through the listener's Tracer,
            /// passing attributes and a start time only when they are given. Any exception, such as
            /// one from a null Tracer, is swallowed, and the new span is returned without a
            /// TelemetrySpan, so the caller always gets a span back.
            /// </summary>
            public override LogSpan StartSpan(string spanName, IEnumerable<KeyValuePair<string, object?>> spanAttributes, DateTime? startTime = null)
            {
                var newSpan = new OpenTelemetrySpan(this.TraceListener)
                {
                    Name = spanName,
                    Parent = this,
                };

                try
                {
                    // With span logging on, the start is also written to the logger; Verbose maps
                    // to Debug there.
                    if (this.TraceListener.SpanLoggingEnabled)
                        this.TraceListener.WriteMessage($"Start span \"{spanName}\"", TraceLevel.Verbose, route: "OpenTelemetrySpan->StartSpan");

                    if (spanAttributes != null && spanAttributes.Any())
                    {
                        if (!startTime.HasValue)
                            newSpan.TelemetrySpan = this.TraceListener.Tracer.StartSpan(spanName, SpanKind.Internal, this.TelemetrySpan, new SpanAttributes(spanAttributes));
                        else
                            newSpan.TelemetrySpan = this.TraceListener.Tracer.StartSpan(spanName, SpanKind.Internal, this.TelemetrySpan, new SpanAttributes(spanAttributes), startTime: startTime.Value);
                    }
                    else
                    {
                        if (!startTime.HasValue)
                            newSpan.TelemetrySpan = this.TraceListener.Tracer.StartSpan(spanName, SpanKind.Internal, this.TelemetrySpan);
                        else
                            newSpan.TelemetrySpan = this.TraceListener.Tracer.StartSpan(spanName, SpanKind.Internal, this.TelemetrySpan, startTime: startTime.Value);
                    }

                    return newSpan;
                }
                catch (Exception)
                {
                    return newSpan;
                }
            }

            public override void SetSpanAttributes(IEnumerable<KeyValuePair<string, object?>> spanAttributes)
            {
                try
                {
                    if (this.TelemetrySpan == null)
                        return;

                    // Each value is turned into a string with ToString, so a null value is passed
                    // on as a null string.
                    foreach (var spanAttribute in spanAttributes)
                        this.TelemetrySpan.SetAttribute(spanAttribute.Key, spanAttribute.Value?.ToString());
                }
                catch (Exception)
                {
                }
            }

            public override void SetSpanAttribute(string key, string value)
            {
                try
                {
                    if (this.TelemetrySpan == null)
                        return;

                    this.TelemetrySpan.SetAttribute(key, value);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// The first error wins: once a code or a non-blank message is stored, later calls are
            /// ignored. Nothing reaches the telemetry span until Dispose.
            /// </summary>
            public override void SetError(int? errorCode, string errorMessage)
            {
                if (this.ErrorCode.HasValue || !string.IsNullOrWhiteSpace(this.ErrorMessage))
                    return;

                this.ErrorCode = errorCode;
                this.ErrorMessage = errorMessage;
            }

            /// <summary>
            /// With span logging on, the message always goes to the logger. Without a TelemetrySpan
            /// it also goes there, but only once. Otherwise it becomes a span event named after the
            /// route, or "Log" when the route is null, with the level, the message and the route as
            /// attributes.
            /// </summary>
            public override void WriteMessage(string message, TraceLevel traceLevel, DateTime dateTime, string? route = null)
            {
                try
                {
                    if (this.TraceListener.SpanLoggingEnabled)
                        this.TraceListener.WriteMessage(message, traceLevel, route);

                    if (this.TelemetrySpan == null)
                    {
                        if (!this.TraceListener.SpanLoggingEnabled)
                            this.TraceListener.WriteMessage(message, traceLevel, route);

                        return;
                    }

                    var spanAttributes = new List<KeyValuePair<string, object?>>()
                    {
                        new KeyValuePair<string, object?>("trace_level", traceLevel.ToString()),
                        new KeyValuePair<string, object?>("message", message),
                    };

                    if (!string.IsNullOrWhiteSpace(route))
                        spanAttributes.Add(new KeyValuePair<string, object?>("route", route));

                    this.TelemetrySpan.AddEvent(route ?? "Log", new SpanAttributes(spanAttributes));
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// The end is logged before the null check, so it appears even for a span that never
            /// got a TelemetrySpan.
            /// </summary>
            public override void Dispose()
            {
                try
                {
                    if (this.TraceListener.SpanLoggingEnabled)
                        this.TraceListener.WriteMessage($"End span \"{this.Name}\"", TraceLevel.Verbose, route: "OpenTelemetrySpan->Dispose");

                    if (this.TelemetrySpan == null)
                        return;

                    if (this.ErrorCode.HasValue)
                        this.TelemetrySpan.SetAttribute("error_code", this.ErrorCode.Value);

                    if (!string.IsNullOrWhiteSpace(this.ErrorMessage))
                        this.TelemetrySpan.SetAttribute("error_message", this.ErrorMessage);

                    // Status is Error when either an error code or a non-blank message was set:
                    // SetError(null, "timeout") gives Error with only the error_message attribute.
                    // Otherwise the status is Ok.
                    if (this.ErrorCode.HasValue || !string.IsNullOrWhiteSpace(this.ErrorMessage))
                        this.TelemetrySpan.SetStatus(Status.Error);
                    else
                        this.TelemetrySpan.SetStatus(Status.Ok);

                    this.TelemetrySpan.End();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Kept to flush and dispose the span exporter; it is null when setup failed before it was
        /// built.
        /// </summary>
        private TracerProvider? TracerProvider { get; set; }

        /// <summary>
        /// Null until setup succeeds; spans started while it is null get no TelemetrySpan.
        /// </summary>
        private Tracer? Tracer { get; set; }

        /// <summary>
        /// Logger named after the service; messages are dropped while it is null.
        /// </summary>
        private ILogger? Logger { get; set; }

        /// <summary>
        /// The services of the logger: its factory and the OpenTelemetry logger provider that
        /// buffers and exports the log records. Kept so they can be flushed and shut down.
        /// </summary>
        private ServiceProvider? LoggerServices { get; set; }

        /// <summary>
        /// Resolved from LoggerServices so that ForceFlush can push out buffered log records.
        /// </summary>
        private LoggerProvider? LoggerProvider { get; set; }

        /// <summary>
        /// When true, span starts, span ends and span messages are also written to the logger. It
        /// is false when the setting is missing or not a valid bool.
        /// </summary>
        private bool SpanLoggingEnabled { get; set; }

        private string? DeploymentName { get; set; }

        private string? EnvironmentName { get; set; }

        private string? _ServiceName { get; set; }

        /// <summary>
        /// Falls back to "MyService" when the value is unset, null or blank, and stores that
        /// fallback on first read.
        /// </summary>
        private string ServiceName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._ServiceName))
                    this._ServiceName = "MyService";

                return this._ServiceName;
            }
            set
            {
                this._ServiceName = value;
            }
        }

        /// <summary>
        /// Takes Key=Value pairs separated by commas: "ServiceName=Orders,SpanLoggingEnabled=true"
        /// gives service name Orders with span logging on. Keys are matched exactly, with no
        /// trimming, and unknown keys are ignored.
        /// </summary>
        public OpenTelemetryTraceListener(string pars)
            : base()
        {
            try
            {
                var parsList = pars.Split(',');
                foreach (var par in parsList)
                {
                    // A pair with nothing after "=" yields a null value; for ServiceName this
                    // leads to the default name.
                    var parKeyVal = par.Split('=').ToList();
                    if (parKeyVal[0] == "ServiceName")
                        this.ServiceName = parKeyVal.ElementAtOrDefault(1)!;
                    else if (parKeyVal[0] == "SpanLoggingEnabled")
                    {
                        var spanLoggingEnabled = false;
                        // TryParse leaves false for a value that is missing or is not "true" or
                        // "false", compared without regard to case.
                        bool.TryParse(parKeyVal.ElementAtOrDefault(1), out spanLoggingEnabled);
                        this.SpanLoggingEnabled = spanLoggingEnabled;
                    }
                    else if (parKeyVal[0] == "DeploymentName")
                        this.DeploymentName = parKeyVal.ElementAtOrDefault(1)!;
                    else if (parKeyVal[0] == "EnvironmentName")
                        this.EnvironmentName = parKeyVal.ElementAtOrDefault(1)!;
                }

                // Deployment and environment names that the settings do not give are read from
                // environment variables. They remain null when those variables are unset.
                if (string.IsNullOrWhiteSpace(this.DeploymentName))
                    this.DeploymentName = Environment.GetEnvironmentVariable("PRIMUM_INSTANCE_DEPLOYMENT_NAME");

                if (string.IsNullOrWhiteSpace(this.EnvironmentName))
                    this.EnvironmentName = Environment.GetEnvironmentVariable("PRIMUM_INSTANCE_DEPLOYMENT_ENVIRONMENT_NAME");

                // Logs and traces share one resource, so both carry the same service name and
                // deployment attributes.
                var resourceBuilder = ResourceBuilder.CreateDefault()
                    .AddService(serviceName: this.ServiceName);
                    
                if (!string.IsNullOrWhiteSpace(this.DeploymentName))
                    resourceBuilder = resourceBuilder.AddAttributes(new Dictionary<string, object>() { { "deployment.name", this.DeploymentName } });

                if (!string.IsNullOrWhiteSpace(this.EnvironmentName))
                    resourceBuilder = resourceBuilder.AddAttributes(new Dictionary<string, object>() { { "deployment.environment.name", this.EnvironmentName } });

                // Existing providers are cleared so log output goes only to OpenTelemetry. Debug
                // is the lowest level let through, which matches the LogDebug calls used for
                // Verbose messages.
                this.LoggerServices = new ServiceCollection().AddLogging(builder =>
                {
                    builder.ClearProviders();
                    builder.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Debug);
                    builder.AddOpenTelemetry(options =>
                    {
                        options.SetResourceBuilder(resourceBuilder)
                            .AddOtlpExporter();
                    });
                }).BuildServiceProvider();
                this.LoggerProvider = this.LoggerServices.GetRequiredService<LoggerProvider>();

                this.Logger = this.LoggerServices.GetRequiredService<ILoggerFactory>().CreateLogger(this.ServiceName);
                // The tracer provider records spans only from the sources added here. The tracer
                // below is requested under the same ServiceName, so its spans are recorded and
                // exported over OTLP.
                this.TracerProvider = Sdk.CreateTracerProviderBuilder()
                    .AddOtlpExporter()
                    .AddSource(this.ServiceName)
                    .SetResourceBuilder(resourceBuilder)
                    .Build();

                this.Tracer = this.TracerProvider.GetTracer(this.ServiceName);
            }
            catch (Exception ex)
            {
                // On any failure the listener takes itself out of Trace.Listeners and reports the
                // error through Log.WriteLine, which never throws. Fields set before the failure
                // keep their values.
                GC.SuppressFinalize(this);
                Trace.Listeners.Remove(this);
                Log.WriteLine(TraceLevel.Warning, $"Removed myself from Trace Listeners because the following exception ocurred: {ex.Message}", route: "OpenTelemetryTraceListener->OpenTelemetryTraceListener");
            }
        }

        /// <summary>
        /// Prefixes the route: route "Api-&gt;Get" with message "done" gives "(Api-&gt;Get): done".
        /// It then maps the level: Info to Information, Warning to Warning, Error to Error, and
        /// Verbose or any other level, such as Off, to Debug.
        /// </summary>
        private void WriteMessage(string message, TraceLevel traceLevel, string? route = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(route))
                    message = $"({route}): {message}";

                switch (traceLevel)
                {
                    case TraceLevel.Verbose:
                    default:
                        this.Logger?.LogDebug(message);
                        break;

                    case TraceLevel.Info:
                        this.Logger?.LogInformation(message);
                        break;

                    case TraceLevel.Warning:
                        this.Logger?.LogWarning(message);
                        break;

                    case TraceLevel.Error:
                        this.Logger?.LogError(message);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts a new trace with no parent. A start time is converted with new DateTimeOffset,
        /// which treats a DateTime of Unspecified kind as local time. Exceptions, such as one from
        /// a null Tracer after a failed setup, leave the returned span without a TelemetrySpan.
        /// </summary>
        public override LogSpan StartRootSpan(string spanName, IEnumerable<KeyValuePair<string, object?>>? spanAttributes = null, TraceLevel spanLevel = TraceLevel.Verbose, DateTime? startTime = null)
        {
            var newSpan = new OpenTelemetrySpan(this)
            {
                Name = spanName,
            };

            try
            {
                if (this.SpanLoggingEnabled)
                    this.WriteMessage($"Start root span \"{spanName}\"", TraceLevel.Verbose, route: "OpenTelemetrySpan->StartRootSpan");

                if (spanAttributes != null && spanAttributes.Any())
                {
                    if (!startTime.HasValue)
                        newSpan.TelemetrySpan = this.Tracer!.StartRootSpan(spanName, SpanKind.Internal, new SpanAttributes(spanAttributes));
                    else 
                        newSpan.TelemetrySpan = this.Tracer!.StartRootSpan(spanName, SpanKind.Internal, new SpanAttributes(spanAttributes), startTime: new DateTimeOffset(startTime.Value));
                }
                else
                {
                    if (!startTime.HasValue)
                        newSpan.TelemetrySpan = this.Tracer!.StartRootSpan(spanName, SpanKind.Internal);
                    else
                        newSpan.TelemetrySpan = this.Tracer!.StartRootSpan(spanName, SpanKind.Internal, startTime: new DateTimeOffset(startTime.Value));
                }

                return newSpan;
            }
            catch (Exception)
            {
                return newSpan;
            }
        }

        /// <summary>
        /// Exports the buffered spans and log records; after a failed setup there is nothing to
        /// flush.
        /// </summary>
        public override void ForceFlush()
        {
            // Waits with no timeout until the export finishes.
            this.TracerProvider?.ForceFlush(Timeout.Infinite);
            this.LoggerProvider?.ForceFlush(Timeout.Infinite);
        }

        /// <summary>
        /// Closing the listener (Trace.Close, or Dispose) exports what is buffered and shuts the
        /// exporters down.
        /// </summary>
        public override void Close()
        {
            this.TracerProvider?.Dispose();
            this.LoggerServices?.Dispose();
            base.Close();
        }

        /// <summary>
        /// Receives what Trace.Write passes to the listeners. Only LogMessage objects are written;
        /// anything else is ignored.
        /// </summary>
        public override void Write(object? o, string category)
        {
            if (!(o is LogMessage messageObj))
                return;

            this.WriteMessage(messageObj.Message!, messageObj.Level, messageObj.Route);
        }
    }
}
