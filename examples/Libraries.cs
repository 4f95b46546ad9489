#:project ../001_CommonUtils/CommonUtils.csproj
#:project ../002_Logging/Logging.csproj
using System.Diagnostics;
using CommonUtils;
using Logging;
using Logging.Models;

// Compression: the text goes out and comes back through Zip and UnZip.
var zipped = CompressionUtils.Zip("Olá! Bem-vindo ao Selsa Rio.");
Console.WriteLine($"Zipped:   {zipped}");
Console.WriteLine($"Unzipped: {CompressionUtils.UnZip(zipped)}");

// Assembly details of this program and of what it references.
var details = AssemblyUtils.GetCurrentAssemblyDetails();
Console.WriteLine($"Assembly: {details.AssemblyData.Name} {details.AssemblyData.Version} (internal: {details.AssemblyData.IsInternal})");
foreach (var reference in details.ReferenceAssemblyData)
    Console.WriteLine($"  references {reference.Name} {reference.Version}");

// Logging: one span with a message and an error, exported over OTLP where a collector listens.
Trace.Listeners.Add(new OpenTelemetryTraceListener("ServiceName=Libraries"));
using (var span = Log.StartRootSpan("Example"))
{
    Log.WriteLine(TraceLevel.Info, "Hello from the libraries example");
    span.SetError(1, "Example error");
    Console.WriteLine($"traceparent: {span.GetSpanContext(LogSpanWrapper.SpanContextType.OpenTelemetry)}");
}
Log.ForceFlush();
