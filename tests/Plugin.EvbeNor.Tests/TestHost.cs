/*
 * Shared test helpers. Setup wires a fresh InMemoryHost into the static PluginContext; StartServer
 * runs the in-process server on a free loopback port; WaitUntil polls a condition with a timeout;
 * and RecordingLog keeps log calls as strings for assertions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Resto.Front.Api;
using Resto.Front.Api.Host;
using Xunit;

// PluginContext is static, as in iikoFront: tests that set it up run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.EvbeNor.Tests
{
    /// <summary> The in-memory host set into PluginContext, and the in-process EvbeNor server replacement. </summary>
    internal static class TestHost
    {
        public const string Token = "test-token";

        /// <summary>
        /// Replaces all three PluginContext services on every call, with ConsoleLog as the default
        /// log. One host serves as both Operations and Notifications, so its ChangeOrder reaches
        /// OrderChanged subscribers.
        /// </summary>
        public static InMemoryHost Setup(ILog log = null)
        {
            var host = new InMemoryHost();
            PluginContext.Log = log ?? new ConsoleLog();
            PluginContext.Operations = host;
            PluginContext.Notifications = host;
            return host;
        }

        public static EvbeNorServer.EvbeNorServer StartServer(out int port)
        {
            // Port 0 lets the OS pick a free port. It is read and the listener stopped, so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new EvbeNorServer.EvbeNorServer(port, Token);
            server.Start();
            return server;
        }

        /// <summary>
        /// Checks every 50 ms and fails the test with "timed out" once 10 seconds have passed.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Each line is the level name and the message. The two-argument Error also appends the
    /// exception's message, e.g. "Error failed boom".
    /// </summary>
    internal class RecordingLog : ILog
    {
        public List<string> Lines { get; } = new List<string>();

        public void Info(string message) => Lines.Add("Info " + message);
        public void Warn(string message) => Lines.Add("Warn " + message);
        public void Error(string message) => Lines.Add("Error " + message);
        public void Error(string message, Exception exception) => Lines.Add("Error " + message + " " + exception.Message);
    }
}
