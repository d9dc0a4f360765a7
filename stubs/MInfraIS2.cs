/*
 * Stand-in for Fendavel.MInfraIS2 and Fendavel.MInfraIS2.Info (the maker's info-service library):
 * the service contract of the local network-info service, its event enums and the data classes of
 * its lists, holding the members the library reads.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp.Web;

namespace Fendavel.MInfraIS2
{
    public enum ClientCommand
    {
        None,
    }

    public enum SignalTyp
    {
        None,
        PowerModeChanged,
    }

    [ServiceContract]
    public interface IClientInfo
    {
        [OperationContract] void SetUserProxy(Guid clientGuid, InternetProxySettings settings);
        [OperationContract] CMIOB_Adapter[] GetCMIOB_AdapterList();
        [OperationContract] CMIOB_IPMac[] GetCMIOB_IPMacList();
        [OperationContract] CMIOB_Connection[] GetCMIOB_ConnectionList();
        [OperationContract] CMIOB_TR64Router[] GetCMIOB_TR64RouterList();
        [OperationContract] CMIOB_RASEntry[] GetCMIOB_RASEntryList();
        [OperationContract] CMIOB_WLanBssid[] GetCMIOB_WLanBssidList();
        [OperationContract] CMIOB_WLanProfile[] GetCMIOB_WLanProfileList();
        [OperationContract] CMIOB_ComputerExtended[] GetCMIOB_ComputerExtendedList();
        [OperationContract] CMIOB_UPnPDevice[] GetCMIOB_UPnPDeviceList();
        [OperationContract] CMIOB_MedienCenter[] GetCMIOB_MedienCenterList();
        [OperationContract] void SelectMask(UInt32 mask);
        [OperationContract] void StartScan(Int32 prio, String clientDataRootPath);
        [OperationContract] void StopScan();
    }
}

namespace Fendavel.MInfraIS2.Info
{
    public enum Visibility { No, Yes }

    public enum UPnPDetectTypeEx { Unknown, Bridge, MediaRceiver, Router }

    public enum HTTPSpecialDetectType { Unknown, PC_System }

    public class CMIOB_IPMac
    {
        public UPnP_RefList UPnP_RefList { get; set; }
        public String NetBiosComment { get; set; }
        public String DNSName { get; set; }
        public String NBName { get; set; }
        public HttpInfo HttpInfo { get; set; }
        public HttpInfoSpecial HttpInfoSpecial { get; set; }
    }

    public class HttpInfo
    {
        public bool IsSpecialDetect { get; set; }
    }

    public class HttpInfoSpecial
    {
        public HTTPSpecialDetectType SpecialType { get; set; }
    }

    public class UPnP_RefList
    {
        public Dictionary<String, UPnP_Ref> upnpdevices { get; set; }
    }

    public class UPnP_Ref
    {
        public UPnPDetectTypeEx DeviceEx { get; set; }
    }

    public class Adapter_RefList
    {
        public Adapter_Ref[] adapters { get; set; }
    }

    public class Adapter_Ref
    {
        public Visibility IPMacVisibilityOnAdapter { get; set; }
        public bool WasInitialDetectProcessed { get; set; }
    }

    public class CMIOB_WLanBssid
    {
        public UInt32[] ChannelList { get; set; }
    }

    public class CMIOB_Adapter { }
    public class CMIOB_Connection { }
    public class CMIOB_TR64Router { }
    public class CMIOB_RASEntry { }
    public class CMIOB_WLanProfile { }
    public class CMIOB_ComputerExtended { }
    public class CMIOB_UPnPDevice { }
    public class CMIOB_MedienCenter { }
}
