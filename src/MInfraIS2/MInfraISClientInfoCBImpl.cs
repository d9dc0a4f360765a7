/*
 * The client side of the info service: it holds the service watcher, keeps shadow copies of the
 * service's lists (fetched once through the client, dropped when the sync is lost) and raises the
 * power events.
 */
using System;
using System.Collections.Generic;
using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;
using Microsoft.Win32;

namespace MCommon.MInfraIS2
{
    public class MInfraISClientInfoCBImpl
    {
        /// <summary>
        /// MInfraISClientInfoMain reads this watcher to build a new ClientInfoClient for every
        /// call.
        /// </summary>
        public readonly MInfraISServiceWatcher _IMInfraISSerivceWatcher;
        /// <summary>
        /// Holds one cached array per element type, keyed by typeof(T). Each list getter below uses
        /// a different element type, so no two lists share an entry.
        /// </summary>
        private readonly Dictionary<Type, Array> _shadowLists = new Dictionary<Type, Array>();

        public MInfraISClientInfoCBImpl(MInfraISServiceWatcher watcher)
        {
            _IMInfraISSerivceWatcher = watcher;
        }

        public bool UseShadowLists { get; set; }

        public event EventHandler<MISCBCustomEventArgs<PowerModes>> PowerEvent;

        public void SignalPowerEvent(PowerModes mode)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot turn it into a null invocation. Handlers run on
            // the thread that calls SignalPowerEvent.
            EventHandler<MISCBCustomEventArgs<PowerModes>> handler = PowerEvent;
            if (handler != null)
                handler(this, new MISCBCustomEventArgs<PowerModes>(mode) { SignalTyp = SignalTyp.PowerModeChanged });
        }

        /// <summary>
        /// Drops the shadow lists, so that each is fetched again on its next read.
        /// </summary>
        public void SyncListLost()
        {
            // Locks the same dictionary as ShadowList, so a clear cannot interleave with a fill.
            lock (_shadowLists)
                _shadowLists.Clear();
        }

        /// <summary>
        /// The fetch runs inside the lock, so one remote call blocks readers of every list until it
        /// returns. If fetch throws, nothing is stored and the exception propagates, so the next
        /// read calls the service again. A null returned by fetch is stored, and it comes back as
        /// null until SyncListLost.
        /// </summary>
        private T[] ShadowList<T>(Func<T[]> fetch)
        {
            lock (_shadowLists)
            {
                Array list;
                if (!_shadowLists.TryGetValue(typeof(T), out list))
                    _shadowLists[typeof(T)] = list = fetch();
                // The cast holds because only the result of a fetch returning T[] is ever stored
                // under typeof(T).
                return (T[])list;
            }
        }

        /// <summary>
        /// The client only matters on the first read after a clear. Later reads return the cached
        /// array without touching whichever client is passed. Every caller gets the same array
        /// instance, so writing into it changes what the others see.
        /// </summary>
        internal CMIOB_Adapter[] GetAdapterList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_AdapterList); }
        internal CMIOB_IPMac[] GetIPMacList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_IPMacList); }
        internal CMIOB_Connection[] GetConnectionList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_ConnectionList); }
        internal CMIOB_TR64Router[] GetTR64RouterList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_TR64RouterList); }
        internal CMIOB_RASEntry[] GetRASEntryList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_RASEntryList); }
        internal CMIOB_WLanBssid[] GetWLanBssidList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_WLanBssidList); }
        internal CMIOB_WLanProfile[] GetWLanProfileList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_WLanProfileList); }
        internal CMIOB_ComputerExtended[] GetComputerExtendedList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_ComputerExtendedList); }
        internal CMIOB_UPnPDevice[] GetUPnPDeviceList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_UPnPDeviceList); }
        internal CMIOB_MedienCenter[] GetMedienCenterList(ClientInfoClient client) { return ShadowList(client.GetCMIOB_MedienCenterList); }
    }
}
