/*
 * Stand-in for the local network-info service (a server that scans the network; it is not
 * rebuilt): one instance answers every call with the lists its host gave it, and keeps the proxy
 * settings last set for each client and the scan state. Hosted by WCF over BasicHttpBinding.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp.Web;

namespace Fendavel.MInfraIS2
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class InfoServiceStandIn : IClientInfo
    {
        private readonly Dictionary<Type, Array> _lists = new Dictionary<Type, Array>();
        public readonly Dictionary<Guid, InternetProxySettings> UserProxies = new Dictionary<Guid, InternetProxySettings>();
        public UInt32 Mask { get; private set; }
        public Int32 Prio { get; private set; }
        public String ClientDataRootPath { get; private set; }
        public Boolean IsScanning { get; private set; }

        /// <summary>
        /// Hosts this instance at the address given, e.g. http://127.0.0.1:8731/info.
        /// </summary>
        public ServiceHost Open(String address)
        {
            ServiceHost host = new ServiceHost(this, new Uri(address));
            host.AddServiceEndpoint(typeof(IClientInfo), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        public void SetList<T>(params T[] list)
        {
            lock (_lists)
                _lists[typeof(T)] = list;
        }

        private T[] List<T>()
        {
            Array list;
            lock (_lists)
                return _lists.TryGetValue(typeof(T), out list) ? (T[])list : new T[0];
        }

        public void SetUserProxy(Guid clientGuid, InternetProxySettings settings)
        {
            lock (UserProxies)
                UserProxies[clientGuid] = settings;
        }

        public CMIOB_Adapter[] GetCMIOB_AdapterList() { return List<CMIOB_Adapter>(); }
        public CMIOB_IPMac[] GetCMIOB_IPMacList() { return List<CMIOB_IPMac>(); }
        public CMIOB_Connection[] GetCMIOB_ConnectionList() { return List<CMIOB_Connection>(); }
        public CMIOB_TR64Router[] GetCMIOB_TR64RouterList() { return List<CMIOB_TR64Router>(); }
        public CMIOB_RASEntry[] GetCMIOB_RASEntryList() { return List<CMIOB_RASEntry>(); }
        public CMIOB_WLanBssid[] GetCMIOB_WLanBssidList() { return List<CMIOB_WLanBssid>(); }
        public CMIOB_WLanProfile[] GetCMIOB_WLanProfileList() { return List<CMIOB_WLanProfile>(); }
        public CMIOB_ComputerExtended[] GetCMIOB_ComputerExtendedList() { return List<CMIOB_ComputerExtended>(); }
        public CMIOB_UPnPDevice[] GetCMIOB_UPnPDeviceList() { return List<CMIOB_UPnPDevice>(); }
        public CMIOB_MedienCenter[] GetCMIOB_MedienCenterList() { return List<CMIOB_MedienCenter>(); }

        public void SelectMask(UInt32 mask)
        {
            Mask = mask;
        }

        public void StartScan(Int32 prio, String clientDataRootPath)
        {
            Prio = prio;
            ClientDataRootPath = clientDataRootPath;
            IsScanning = true;
        }

        public void StopScan()
        {
            IsScanning = false;
        }
    }
}
