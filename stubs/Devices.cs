/*
 * Stand-ins for two devices of this host that cannot be had here: the WLAN adapters
 * (Fendavel.MSystemHlp.WLAN) and the RAS phonebook and dialer (Fendavel.MSystemHlp.Ras). A test or
 * the example adds the adapters and phonebook entries; the devices keep what is connected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Fendavel.MSystemHlp.OS;

namespace Fendavel.MSystemHlp.WLAN
{
    public static class WlanDevice
    {
        private class Adapter
        {
            public IPAddress Address;
            public IPAddress Gateway;
            public String[] Profiles;
        }

        private static readonly Dictionary<Guid, Adapter> s_adapters = new Dictionary<Guid, Adapter>();
        private static readonly BlockingCollection<Action> s_notifications = new BlockingCollection<Action>();

        static WlanDevice()
        {
            // One thread reports the state changes in order, as the system's WLAN notifications do.
            Thread notifier = new Thread(() =>
            {
                foreach (Action notification in s_notifications.GetConsumingEnumerable())
                {
                    notification();
                }
            });
            notifier.IsBackground = true;
            notifier.Start();
        }

        public static void AddAdapter(Guid adapter, IPAddress address, IPAddress gateway, params String[] profiles)
        {
            lock (s_adapters)
                s_adapters[adapter] = new Adapter { Address = address, Gateway = gateway, Profiles = profiles };
        }

        public static SystemErrorCodes Connect(Guid adapter, String profile, Action<WLANCONNSTATE, WLANERRES> notify)
        {
            Adapter found;
            lock (s_adapters)
                if (!s_adapters.TryGetValue(adapter, out found) || Array.IndexOf(found.Profiles, profile) < 0)
                    return SystemErrorCodes.ERROR_NOT_FOUND;
            s_notifications.Add(() => notify(WLANCONNSTATE.CONNECTING, WLANERRES.NONE));
            s_notifications.Add(() => notify(WLANCONNSTATE.CONNECTED, WLANERRES.NONE));
            return SystemErrorCodes.ERROR_SUCCESS;
        }

        public static SystemErrorCodes Disconnect(Guid adapter, Action<WLANCONNSTATE, WLANERRES> notify)
        {
            lock (s_adapters)
                if (!s_adapters.ContainsKey(adapter))
                    return SystemErrorCodes.ERROR_NOT_FOUND;
            s_notifications.Add(() => notify(WLANCONNSTATE.DISCONNECTING, WLANERRES.NONE));
            s_notifications.Add(() => notify(WLANCONNSTATE.DISCONNECTED, WLANERRES.NONE));
            return SystemErrorCodes.ERROR_SUCCESS;
        }

        public static SystemErrorCodes GetAddresses(Guid adapter, out IPAddress address, out IPAddress gateway)
        {
            Adapter found;
            address = gateway = null;
            lock (s_adapters)
                if (!s_adapters.TryGetValue(adapter, out found))
                    return SystemErrorCodes.ERROR_NOT_FOUND;
            address = found.Address;
            gateway = found.Gateway;
            return SystemErrorCodes.ERROR_SUCCESS;
        }
    }
}

namespace Fendavel.MSystemHlp.Ras
{
    public static class RasDevice
    {
        private class Entry
        {
            public IPAddress Client;
            public IPAddress Server;
            public IntPtr Handle;
        }

        private static readonly Dictionary<String, Entry> s_phonebook = new Dictionary<String, Entry>();
        private static int s_lastHandle;

        public static void AddEntry(String name, IPAddress client, IPAddress server)
        {
            lock (s_phonebook)
                s_phonebook[name] = new Entry { Client = client, Server = server };
        }

        public static SystemErrorCodes Dial(String name, out IntPtr handle, out IPAddress client, out IPAddress server)
        {
            handle = IntPtr.Zero;
            client = server = null;
            lock (s_phonebook)
            {
                Entry entry;
                if (!s_phonebook.TryGetValue(name, out entry))
                    return SystemErrorCodes.ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
                if (entry.Handle == IntPtr.Zero)
                    entry.Handle = new IntPtr(++s_lastHandle);
                handle = entry.Handle;
                client = entry.Client;
                server = entry.Server;
            }
            return SystemErrorCodes.ERROR_SUCCESS;
        }

        public static SystemErrorCodes Hangup(String name)
        {
            lock (s_phonebook)
            {
                Entry entry;
                if (name == null || !s_phonebook.TryGetValue(name, out entry) || entry.Handle == IntPtr.Zero)
                    return SystemErrorCodes.ERROR_NO_CONNECTION;
                entry.Handle = IntPtr.Zero;
            }
            return SystemErrorCodes.ERROR_SUCCESS;
        }
    }
}
