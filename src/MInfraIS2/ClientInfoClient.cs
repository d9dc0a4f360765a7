/*
 * WCF client of the local network-info service over BasicHttpBinding, at the address that the
 * service watcher holds.
 */
using System;
using System.ServiceModel;
using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp.Web;

namespace MCommon.MInfraIS2
{
    /// <summary>
    /// Knows where the info service answers, e.g. http://127.0.0.1:8731/info.
    /// </summary>
    public class MInfraISServiceWatcher
    {
        /// <summary>
        /// The address is stored as given, with no check. A null or malformed address only fails
        /// later, when ClientInfoClient passes it to EndpointAddress.
        /// </summary>
        public MInfraISServiceWatcher(String serviceAddress)
        {
            ServiceAddress = serviceAddress;
        }

        public String ServiceAddress { get; private set; }
    }

    /// <summary>
    /// Each operation forwards straight to the channel that ClientBase opens on first use. The
    /// binding is a BasicHttpBinding with default settings, so it must match how the service side
    /// is hosted. A failed transport call comes back as a CommunicationException, which
    /// MInfraISClientInfoMain.Call catches to abort the client.
    /// </summary>
    internal class ClientInfoClient : ClientBase<IClientInfo>, IClientInfo
    {
        /// <summary>
        /// The address is read from the watcher once, while the base constructor runs. A null
        /// watcher throws before any channel exists, and a string that is not an absolute URI
        /// throws from EndpointAddress.
        /// </summary>
        public ClientInfoClient(MInfraISClientInfoCBImpl cbImpl, MInfraISServiceWatcher watcher)
            : base(new BasicHttpBinding(), new EndpointAddress(watcher.ServiceAddress))
        {
        }

        public void SetUserProxy(Guid clientGuid, InternetProxySettings settings) { Channel.SetUserProxy(clientGuid, settings); }
        /// <summary>
        /// Each list getter returns a freshly deserialized array from the service reply.
        /// MInfraISClientInfoCBImpl keeps the first such array per type, so these getters are
        /// mostly reached through it.
        /// </summary>
        public CMIOB_Adapter[] GetCMIOB_AdapterList() { return Channel.GetCMIOB_AdapterList(); }
        public CMIOB_IPMac[] GetCMIOB_IPMacList() { return Channel.GetCMIOB_IPMacList(); }
        public CMIOB_Connection[] GetCMIOB_ConnectionList() { return Channel.GetCMIOB_ConnectionList(); }
        public CMIOB_TR64Router[] GetCMIOB_TR64RouterList() { return Channel.GetCMIOB_TR64RouterList(); }
        public CMIOB_RASEntry[] GetCMIOB_RASEntryList() { return Channel.GetCMIOB_RASEntryList(); }
        public CMIOB_WLanBssid[] GetCMIOB_WLanBssidList() { return Channel.GetCMIOB_WLanBssidList(); }
        public CMIOB_WLanProfile[] GetCMIOB_WLanProfileList() { return Channel.GetCMIOB_WLanProfileList(); }
        public CMIOB_ComputerExtended[] GetCMIOB_ComputerExtendedList() { return Channel.GetCMIOB_ComputerExtendedList(); }
        public CMIOB_UPnPDevice[] GetCMIOB_UPnPDeviceList() { return Channel.GetCMIOB_UPnPDeviceList(); }
        public CMIOB_MedienCenter[] GetCMIOB_MedienCenterList() { return Channel.GetCMIOB_MedienCenterList(); }
        /// <summary>
        /// The mask, priority and path go to the service unchecked. MInfraISClientInfoMain keeps
        /// its own copies of them.
        /// </summary>
        public void SelectMask(UInt32 mask) { Channel.SelectMask(mask); }
        public void StartScan(Int32 prio, String clientDataRootPath) { Channel.StartScan(prio, clientDataRootPath); }
        public void StopScan() { Channel.StopScan(); }
    }
}
