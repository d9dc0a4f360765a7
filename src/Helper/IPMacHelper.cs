/*
 * Static helpers that classify a scanned device record (`CMIOB_IPMac`) by its UPnP device list,
 * its NetBIOS or DNS names, or its HTTP detection result. Every predicate returns false for a null
 * record. The class also supplies fixed display-name strings, formats a share's free and total
 * size, pads IPv4 strings so they sort numerically, and checks whether any adapter reference shows
 * a device.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Fendavel.MInfraIS2.Info;

namespace MCommon.Helper
{
    /// <summary>
    /// Class containing mcommon specif helper functions for use at business layer
    /// </summary>
    public class IPMacHelper
    {
        /// <summary>
        /// True when the record lists a UPnP device whose `DeviceEx` is Bridge. The next two
        /// methods test MediaRceiver and Router in the same way.
        /// </summary>
        public static bool IsSpeedportW102Basis(CMIOB_IPMac ipmac)
        {
            return IsSpecificUpnpDevice(ipmac, UPnPDetectTypeEx.Bridge);
        }

        public static bool IsSpeedportW102WLANAdapter(CMIOB_IPMac ipmac)
        {
            return IsSpecificUpnpDevice(ipmac, UPnPDetectTypeEx.MediaRceiver);
        }

        public static bool IsSpeedportW102Bridge(CMIOB_IPMac ipmac)
        {
            return IsSpecificUpnpDevice(ipmac, UPnPDetectTypeEx.Router);
        }

        /// <summary>
        /// Returns false when the record, its list or its dictionary is null or empty. Otherwise it
        /// returns true at the first non-null entry whose `DeviceEx` equals the requested type,
        /// skipping null entries.
        /// </summary>
        public static bool IsSpecificUpnpDevice(CMIOB_IPMac ipmac, UPnPDetectTypeEx upnpDetectType)
        {
            bool isSpecificUpnpDevice = false;

            if (ipmac == null || ipmac.UPnP_RefList == null || ipmac.UPnP_RefList.upnpdevices == null || ipmac.UPnP_RefList.upnpdevices.Count <= 0)
                return isSpecificUpnpDevice;
            
            foreach (KeyValuePair<String, UPnP_Ref> keyPair in ipmac.UPnP_RefList.upnpdevices)
            {
                UPnP_Ref upnpRef = keyPair.Value;

                if (upnpRef != null && upnpRef.DeviceEx == upnpDetectType)
                {
                    isSpecificUpnpDevice = true;
                    break;
                }
            }

            return isSpecificUpnpDevice;
        }

        /// <summary>
        /// Uses exact, case-sensitive ordinal comparisons. The result is true when the NetBIOS
        /// comment matches, or when the DNS name equals one of the three host names. A null field
        /// compares as unequal.
        /// </summary>
        public static bool IsFritzBox(CMIOB_IPMac ipmac)
        {
            bool isFritzBox = false;

            if (ipmac == null)
                return isFritzBox;


            if (String.Equals(ipmac.NetBiosComment, "FRITZ!Box"))
                return true;

            if (String.Equals(ipmac.DNSName, "fritz.fonwlan.box"))
                return true;

            if (String.Equals(ipmac.DNSName, "fritz.box"))
                return true;

            //fritz.fon.box
            if (String.Equals(ipmac.DNSName, "fritz.fon.box"))
                return true;



            return isFritzBox;
        }

        /// <summary>
        /// Constant display names returned unchanged by the properties that follow.
        /// </summary>
        public static string FritzBoxName
        {
            get { return "Fritz!Box"; }
        }

        public static string FritzBox3170Name
        {
            get { return "FRITZ!Box WLAN 3170"; }
        }

        public static string FritzBox3270Name
        {
            get { return "FRITZ!Box WLAN 3270"; }
        }

        public static string FritzBox7170Name
        {
            get { return "FRITZ!Box Fon WLAN 7170"; }
        }

        public static string FritzBox7270Name
        {
            get { return "FRITZ!Box Fon WLAN 7270"; }
        }

        public static string FritzBox7390Name
        {
            get { return "FRITZ!Box Fon WLAN 7390"; }
        }

        public static string FritzBox3370Name
        {
            get { return "FRITZ!Box WLAN 3370"; }
        }

        public static string SpeedportW100BridgeName
        {
            get { return "Speedport W 100 Bridge"; }
        }

        public static string SpeedportW100BridgeRouterAdapter
        {
            get { return "Speedport W 100 Bridge Router Adapter"; }
        }

        public static string SpeedportW100BridgeMediaReceiverAdapterName
        {
            get { return "Speedport W 100 Bridge Media Receiver Adapter"; }
        }

        public static string SpeedportRouterName
        {
            get { return "Speedport Router"; }
        }

        public static string SpeedportW100RepeaterName
        {
            get { return "Speedport W 100 Repeater"; }
        }

        public static string SpeedportLTERouterName
        {
            get { return "Speedport LTE Router"; }
        }

        /// <summary>
        /// Case-sensitive prefix match on the NetBIOS name. A null or empty name gives false.
        /// </summary>
        public static bool IsLGNAS(CMIOB_IPMac ipmac)
        {
            bool isLGNAS = false;

            if (ipmac == null)
                return isLGNAS;

            if(String.IsNullOrEmpty(ipmac.NBName))
                return false;

            if (ipmac.NBName.StartsWith("LG-NAS"))
                return true;

            return isLGNAS;
        }

        
        /// <summary>
        /// The same prefix test, applied to the DNS name.
        /// </summary>
        public static bool IsSpeedphone700(CMIOB_IPMac ipmac)
        {
            bool isSpeedphone700 = false;

            if (ipmac == null)
                return isSpeedphone700;

            if(String.IsNullOrEmpty(ipmac.DNSName))
                return false;

            if (ipmac.DNSName.StartsWith("Speedphone700"))
                return true;

            return isSpeedphone700;
        }

        public static bool IsSpeedportLTERouter(CMIOB_IPMac ipmac)
        {
            bool isTypeOfDevice = false;

            // True only when HTTP information exists, special detection is set, and the special
            // type is PC_System.
            if (ipmac == null || ipmac.HttpInfo == null || !ipmac.HttpInfo.IsSpecialDetect)
                return isTypeOfDevice;

            if (ipmac.HttpInfoSpecial.SpecialType == HTTPSpecialDetectType.PC_System)
            {
                return true;
            }

            return isTypeOfDevice;
        }

        /// <summary>
        /// MCO-5144 product specific method
        /// </summary>
        public static string GetShareExCombinedSizeString(long freeBytes, long totalBytes)
        {
            string tmpShareExSpaceCombined = null;
            // Returns null only when both sizes are 0. For example, 53,687,091,200 free of
            // 107,374,182,400 bytes gives "50 von 100 GB frei", and 0 free of that total gives "0
            // von 100 GB frei".
            if (freeBytes != 0 || totalBytes != 0)
            {
                tmpShareExSpaceCombined = String.Format("{0} von {1} GB frei",
                    BytesToGByte((UInt64)freeBytes), BytesToGByte((UInt64)totalBytes));
            }
            return tmpShareExSpaceCombined;
        }

        ///<summary>
        ///Converts the given number of bytes to gigabytes
        ///</summary>
        ///<remarks>
        ///1 GiB = 2^30 bytes
        ///</remarks>
        private static ulong BytesToGByte(UInt64 bytes)
        {
            // The divisor 1,073,741,824 fits in an int. Integer division drops the fraction, so
            // 2,147,483,647 bytes gives 1.
            return bytes / (1024 * 1024 * 1024);
        }

        /// <summary>
        /// product specific method
        /// MCO-4959
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static string GetSortableIP(string ip)
        {
            if (!string.IsNullOrEmpty(ip))
            {
                string[] ipparts = ip.Split('.');

                for (int i = 0; i < ipparts.Length; i++)
                {
                    if (ipparts[i].Length == 1)
                    {
                        ipparts[i] = "00" + ipparts[i];
                    }
                    else if (ipparts[i].Length == 2)
                    {
                        ipparts[i] = "0" + ipparts[i];
                    }
                }

                // At most the first four parts are joined back together.
                ip = string.Join(".", ipparts, 0, Math.Min(ipparts.Length, 4));

                return ip;
            }

            return null;
        }

    
        public static bool IsMinOneAdapterRefDetected(Adapter_RefList adapter_RefList)
        {
            bool oneRefDetected = false;

            // Returns false for a null or empty list. Otherwise it returns true at the first
            // adapter reference where the device is visible and the initial detection has been
            // processed.
            if (adapter_RefList == null || adapter_RefList.adapters == null || adapter_RefList.adapters.Length < 1)
                return oneRefDetected;

            //Now walk through all adapters
            foreach(Adapter_Ref adapterRef in adapter_RefList.adapters)
            {
                if(adapterRef.IPMacVisibilityOnAdapter == Visibility.Yes && adapterRef.WasInitialDetectProcessed)
                {
                    oneRefDetected = true;
                    break;
                }
            }
           
            return oneRefDetected;
        }
    }
}
