/*
 * Helpers for tests: a free loopback port, polling with a timeout, and copying a list under its
 * own lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MCommon.Tests
{
    static class TestHosts
    {
        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and released for the
            // caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits up to the seconds given for the condition.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 5)
        {
            // Polls every 50 ms, so the default 5 seconds gives at most 100 sleeps, and checks one
            // more time at the end.
            for (int i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        public static List<T> Snapshot<T>(List<T> list)
        {
            // Locks the list itself, as its writers do, so the copy never sees a half-done Add.
            lock (list)
                return new List<T>(list);
        }
    }
}
