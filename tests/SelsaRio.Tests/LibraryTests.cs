/*
 * Tests shared library code without the phone: the compression helpers, ResultObject's error text,
 * assembly details and the OpenTelemetry trace listener. The log test starts a local HTTP receiver
 * and points the OTLP exporter at it through environment variables. It then writes log lines and
 * spans and waits until their text turns up in the posted bodies. Its finally block restores the
 * variables, removes the listener and clears the current span, so later tests start from the same
 * state.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using CommonUtils;
using Logging;
using Logging.Models;

[assembly: AssemblyUtils.InternalAssembly("true")]

namespace SelsaRio.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ZipRoundTripsTextBehindItsUtf8Length()
        {
            var text = "Olá, coração! Pão de açúcar €5";

            var zipped = CompressionUtils.Zip(text);

            Assert.Equal(text, CompressionUtils.UnZip(zipped));
            // The first four bytes of the decoded payload hold the UTF-8 byte count, not the
            // character count. Accented letters and € take more than one byte each.
            Assert.Equal(Encoding.UTF8.GetByteCount(text), BitConverter.ToInt32(Convert.FromBase64String(zipped), 0));
            // A three-byte payload must make UnZip throw some kind of ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => CompressionUtils.UnZip(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
        }

        [Fact]
        public void ResultObjectBuildsFullErrorMessage()
        {
            var failed = new ResultObject<int> { ErrorCode = 404, ErrorMessage = "Not found", ErrorDetail = "key missing" };
            // A blank detail is left out of the full message, and a zero error code counts as
            // success.
            var saved = new ResultObject<int> { ErrorMessage = "Saved", ErrorDetail = " " };

            Assert.Equal("Not found (404) >> key missing", failed.FullErrorMessage);
            Assert.False(failed.IsSuccess);
            Assert.Equal("Saved (0)", saved.FullErrorMessage);
            Assert.True(saved.IsSuccess);
        }

        [Fact]
        public void AssemblyUtilsFlagsInternalAssemblies()
        {
            var details = AssemblyUtils.GetCurrentAssemblyDetails();
            var assembly = typeof(LibraryTests).Assembly;

            Assert.True(details.AssemblyData.IsInternal);
            // The reported version is the informational version, not the assembly's numeric
            // version.
            Assert.NotEqual(assembly.GetName().Version!.ToString(), details.AssemblyData.Version);
            Assert.Equal(assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion, details.AssemblyData.Version);
            var commonUtils = Assert.Single(details.ExternalReferenceAssemblyData, query => query.Name == "CommonUtils");
            Assert.Equal("1.0.0.0", commonUtils.Version);
        }

        [Fact]
        public void LogExportsSpansWithMessageAndError()
        {
            // A small OTLP receiver on a free loopback port keeps every body the exporter posts.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Binding port 0 lets the system pick a free port. The probe is stopped so that
            // HttpListener can take the same port.
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var receiver = new HttpListener();
            receiver.Prefixes.Add($"http://127.0.0.1:{port}/");
            receiver.Start();
            var bodies = new List<byte[]>();
            // Runs in the background while the receiver listens. Each body is added under the lock
            // so that Received can scan the list while more bodies arrive.
            _ = Task.Run(async () =>
            {
                while (receiver.IsListening)
                {
                    var context = await receiver.GetContextAsync();
                    using var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body);
                    lock (bodies)
                        bodies.Add(body.ToArray());
                    context.Response.Close();
                }
            });
            bool Received(string text)
            {
                lock (bodies)
                    return bodies.Any(query => query.AsSpan().IndexOf(Encoding.UTF8.GetBytes(text)) >= 0);
            }

            var settings = new Dictionary<string, string>
            {
                ["OTEL_EXPORTER_OTLP_ENDPOINT"] = $"http://127.0.0.1:{port}",
                ["OTEL_EXPORTER_OTLP_PROTOCOL"] = "http/protobuf",
                // Log records wait a minute in their batch: only a flush or the close sends them sooner.
                ["OTEL_BLRP_SCHEDULE_DELAY"] = "60000",
            };
            // Keeps each variable's earlier value, null when unset, so the finally block can put
            // it back.
            var saved = settings.Keys.ToDictionary(query => query, Environment.GetEnvironmentVariable);
            foreach (var setting in settings)
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            // The variables are already set at this point, so the listener is built with them in
            // place.
            var listener = new OpenTelemetryTraceListener("ServiceName=LibraryTests");
            Trace.Listeners.Add(listener);
            try
            {
                // Without a span the message reaches the listener's logger through Trace.
                Log.WriteLine(TraceLevel.Warning, "Written outside any span");

                var root = Log.StartRootSpan("Order checkout");
                var child = Log.StartSpan("Card payment");
                Log.WriteLine(TraceLevel.Info, "Payment sent to the gateway");
                child.SetError(51, "Card declined");
                // The OpenTelemetry context splits on '-' like a W3C traceparent. Index 1 is the
                // 32-hex trace id, which the child shares with the root, and index 2 is the span
                // id, which differs.
                var rootContext = root.GetSpanContext(LogSpanWrapper.SpanContextType.OpenTelemetry)!.Split('-');
                var childContext = child.GetSpanContext(LogSpanWrapper.SpanContextType.OpenTelemetry)!.Split('-');

                Assert.Equal(rootContext[1], childContext[1]);
                Assert.NotEqual(rootContext[2], childContext[2]);
                Assert.Equal(32, childContext[1].Length);

                // Disposing the child makes the root current again. Disposing the root leaves no
                // current span.
                child.Dispose();
                Assert.Same(root, Log.ContextProvider.GetCurrentSpanWrapper());
                root.Dispose();
                Assert.Null(Log.ContextProvider.GetCurrentSpanWrapper());

                // Sends the batched records now instead of after the one-minute schedule delay.
                Log.ForceFlush();
                foreach (var text in new[] { "Order checkout", "Card payment", "Payment sent to the gateway", "Card declined" })
                    Assert.True(SpinWait.SpinUntil(() => Received(text), 10000), text);
                Assert.True(SpinWait.SpinUntil(() => Received("Written outside any span"), 10000));

                Log.WriteLine(TraceLevel.Error, "Written before the close");
                // The record is still waiting in its batch, so closing the listener must send it.
                listener.Close();
                Assert.True(SpinWait.SpinUntil(() => Received("Written before the close"), 10000));
            }
            finally
            {
                // Clears any span still current if an assertion failed before the disposals.
                Log.ContextProvider.SetCurrentSpanWrapper(null);
                Trace.Listeners.Remove(listener);
                foreach (var setting in saved)
                    Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            }
        }
    }
}
