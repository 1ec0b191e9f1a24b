/*
 * Starts LastFmServer.exe on a free loopback port, waits for its first output line and points
 * LastFMClient's static settings at it; the server's later output lines are also kept in calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EverlyLastFM;
using Xunit;

namespace Tests
{
    // The Last.fm stand-in from stubs/, with the account alice / wonder, and the client pointed at it.
    public sealed class LastFmStandIn : IDisposable
    {
        readonly Process server;
        public readonly List<string> calls = new List<string>();

        public LastFmStandIn()
        {
            // Binding port 0 makes the system pick a free port, which is read and then released
            // for the server to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            server = Process.Start(new ProcessStartInfo("mono",
                $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LastFmServer.exe")}\" {port} key secret alice wonder")
            { UseShellExecute = false, RedirectStandardOutput = true });
            using (ManualResetEventSlim listening = new ManualResetEventSlim())
            {
                // Any first line means the server is up; the wait gives up after 20 seconds.
                server.OutputDataReceived += (s, e) => { lock (calls) calls.Add(e.Data); listening.Set(); };
                server.BeginOutputReadLine();
                Assert.True(listening.Wait(20000));
            }
            // These fields are static, so every LastFMClient created afterwards talks to this
            // server.
            LastFMClient.apiRoot = $"http://127.0.0.1:{port}/2.0/";
            LastFMClient.apiKey = "key";
            LastFMClient.apiSecret = "secret";
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
