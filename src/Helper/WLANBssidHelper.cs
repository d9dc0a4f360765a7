/*
 * Sorts an access point into the 2.4 GHz or 5 GHz band by its first listed channel, and returns
 * fixed channel lists per band; a null entry or an empty channel list matches neither band.
 */
using System;
using Fendavel.MInfraIS2.Info;

namespace MCommon.Helper
{
    public class WLANBssidHelper
    {
        public static bool Is24GHz(CMIOB_WLanBssid wlanbssid)
        {
            if (wlanbssid == null ||
                wlanbssid.ChannelList == null || wlanbssid.ChannelList.Length < 1)
            {
                return false;
            }
            // Channel 14 or below means 2.4 GHz, so 6 gives true and 36 gives false; Is5GHz uses
            // the opposite test.
            if (wlanbssid.ChannelList[0] < 15)
            {
                return true;
            }
            return false;
        }

        public static bool Is5GHz(CMIOB_WLanBssid wlanbssid)
        {
            if (wlanbssid == null ||
                wlanbssid.ChannelList == null || wlanbssid.ChannelList.Length < 1)
            {
                return false;
            }
            if (wlanbssid.ChannelList[0] >= 15)
            {
                return true;
            }
            return false;
        }

        public static UInt32[] Get24GHzChannels()
        {
            // Each call returns a new array.
            return new UInt32[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
        }

        public static UInt32[] Get5GHzChannels()
        {
            return new UInt32[] { 36, 40, 44, 48, 52, 56, 60, 64, 100, 104, 108, 112, 116, 120, 124, 128, 132, 136, 140 };
        }
    }
}
