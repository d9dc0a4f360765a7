/*
 * Tests the static helpers IPMacHelper and WLANBssidHelper on records of the info library, each
 * filled with only the properties a check reads. They fix which UPnP type, name, HTTP detection or
 * adapter-ref flags make a check true, and how sizes and addresses are formatted. They also fix
 * how a BSSID's band follows its channels, and that null records or unset fields give false or
 * null without throwing.
 */
using System.Collections.Generic;
using Fendavel.MInfraIS2.Info;
using MCommon.Helper;
using Xunit;

namespace MCommon.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// The null entry under "a" means a helper walking upnpdevices must pass over null values
        /// without throwing to reach "b" and its DeviceEx.
        /// </summary>
        private static CMIOB_IPMac WithUpnp(UPnPDetectTypeEx type)
        {
            var devices = new Dictionary<string, UPnP_Ref> { { "a", null }, { "b", new UPnP_Ref { DeviceEx = type } } };
            return new CMIOB_IPMac { UPnP_RefList = new UPnP_RefList { upnpdevices = devices } };
        }

        [Fact]
        public void SpeedportW102ChecksTellTheUpnpDevicesApart()
        {
            var bridge = WithUpnp(UPnPDetectTypeEx.Bridge);
            var receiver = WithUpnp(UPnPDetectTypeEx.MediaRceiver);
            var router = WithUpnp(UPnPDetectTypeEx.Router);
            Assert.True(IPMacHelper.IsSpeedportW102Basis(bridge));
            Assert.False(IPMacHelper.IsSpeedportW102Basis(router));
            Assert.True(IPMacHelper.IsSpeedportW102WLANAdapter(receiver));
            Assert.False(IPMacHelper.IsSpeedportW102WLANAdapter(bridge));
            Assert.True(IPMacHelper.IsSpeedportW102Bridge(router));
            Assert.False(IPMacHelper.IsSpeedportW102Bridge(receiver));
        }

        [Fact]
        public void DevicesAreFoundByTheirNames()
        {
            // Either NetBiosComment or DNSName can identify the device; the upper-case DNS name
            // failing shows the DNS comparison is case-sensitive.
            Assert.True(IPMacHelper.IsFritzBox(new CMIOB_IPMac { NetBiosComment = "FRITZ!Box" }));
            foreach (var dns in new[] { "fritz.box", "fritz.fon.box", "fritz.fonwlan.box" })
                Assert.True(IPMacHelper.IsFritzBox(new CMIOB_IPMac { DNSName = dns }));
            Assert.False(IPMacHelper.IsFritzBox(new CMIOB_IPMac { DNSName = "FRITZ.BOX" }));
            // The NB name with a suffix passes while the lower-case one fails.
            Assert.True(IPMacHelper.IsLGNAS(new CMIOB_IPMac { NBName = "LG-NAS-01" }));
            Assert.False(IPMacHelper.IsLGNAS(new CMIOB_IPMac { NBName = "lg-nas" }));
            // The DNS name passes with a suffix after Speedphone700; a name without that text
            // fails.
            Assert.True(IPMacHelper.IsSpeedphone700(new CMIOB_IPMac { DNSName = "Speedphone700-12" }));
            Assert.False(IPMacHelper.IsSpeedphone700(new CMIOB_IPMac { DNSName = "Speedport" }));
        }

        [Fact]
        public void SpeedportLteRouterNeedsSpecialHttpDetection()
        {
            // Both conditions are needed, IsSpecialDetect and SpecialType PC_System; clearing the
            // flag alone turns the result false.
            var lte = new CMIOB_IPMac
            {
                HttpInfo = new HttpInfo { IsSpecialDetect = true },
                HttpInfoSpecial = new HttpInfoSpecial { SpecialType = HTTPSpecialDetectType.PC_System },
            };
            Assert.True(IPMacHelper.IsSpeedportLTERouter(lte));
            lte.HttpInfo.IsSpecialDetect = false;
            Assert.False(IPMacHelper.IsSpeedportLTERouter(lte));
        }

        [Fact]
        public void FormatsShareSizesAndSortableAddresses()
        {
            // The byte counts are whole multiples of 1073741824: 53687091200 gives 50 and
            // 107374182400 gives 100, so free comes first and total second in the text. Zero sizes
            // give null instead of a string.
            Assert.Equal("50 von 100 GB frei", IPMacHelper.GetShareExCombinedSizeString(53687091200, 107374182400));
            Assert.Null(IPMacHelper.GetShareExCombinedSizeString(0, 0));
            // Each octet is zero-padded to three digits, "1" to "001" and "5" to "005", so string
            // order matches numeric order.
            Assert.Equal("192.168.001.005", IPMacHelper.GetSortableIP("192.168.1.5"));
        }

        [Fact]
        public void AnAdapterRefCountsWhenVisibleAndProcessed()
        {
            // One ref is hidden but processed, one visible but not processed, one both visible and
            // processed; only a list holding the last one counts.
            var hidden = new Adapter_Ref { IPMacVisibilityOnAdapter = Visibility.No, WasInitialDetectProcessed = true };
            var pending = new Adapter_Ref { IPMacVisibilityOnAdapter = Visibility.Yes };
            var seen = new Adapter_Ref { IPMacVisibilityOnAdapter = Visibility.Yes, WasInitialDetectProcessed = true };
            Assert.False(IPMacHelper.IsMinOneAdapterRefDetected(new Adapter_RefList { adapters = new[] { hidden, pending } }));
            Assert.True(IPMacHelper.IsMinOneAdapterRefDetected(new Adapter_RefList { adapters = new[] { hidden, seen } }));
        }

        [Fact]
        public void BssidBandsFollowTheFirstChannel()
        {
            // Only the first channel decides the band: {6, 40} counts as 2.4 GHz although 40 is a
            // 5 GHz channel, and {36} counts as 5 GHz.
            Assert.True(WLANBssidHelper.Is24GHz(new CMIOB_WLanBssid { ChannelList = new uint[] { 6, 40 } }));
            Assert.False(WLANBssidHelper.Is5GHz(new CMIOB_WLanBssid { ChannelList = new uint[] { 6, 40 } }));
            Assert.True(WLANBssidHelper.Is5GHz(new CMIOB_WLanBssid { ChannelList = new uint[] { 36 } }));
            Assert.False(WLANBssidHelper.Is24GHz(new CMIOB_WLanBssid { ChannelList = new uint[] { 36 } }));
            // An empty ChannelList has no first channel and gives neither band without throwing.
            var empty = new CMIOB_WLanBssid { ChannelList = new uint[0] };
            Assert.False(WLANBssidHelper.Is24GHz(empty) || WLANBssidHelper.Is5GHz(empty));
            // The 2.4 GHz list holds 13 channels; the 5 GHz list starts at 36 and holds 19.
            Assert.Equal(13, WLANBssidHelper.Get24GHzChannels().Length);
            Assert.Equal(36u, WLANBssidHelper.Get5GHzChannels()[0]);
            Assert.Equal(19, WLANBssidHelper.Get5GHzChannels().Length);
        }

        [Fact]
        public void NullRecordsAndEmptyFieldsGiveFalseOrNull()
        {
            // A record with every property left null, to show the checks tolerate missing
            // sub-objects.
            var empty = new CMIOB_IPMac();
            Assert.False(IPMacHelper.IsSpecificUpnpDevice(null, UPnPDetectTypeEx.Bridge));
            Assert.False(IPMacHelper.IsSpecificUpnpDevice(empty, UPnPDetectTypeEx.Bridge));
            Assert.False(IPMacHelper.IsFritzBox(null) || IPMacHelper.IsFritzBox(empty));
            Assert.False(IPMacHelper.IsLGNAS(null) || IPMacHelper.IsLGNAS(empty));
            Assert.False(IPMacHelper.IsSpeedphone700(null) || IPMacHelper.IsSpeedphone700(empty));
            Assert.False(IPMacHelper.IsSpeedportLTERouter(null) || IPMacHelper.IsSpeedportLTERouter(empty));
            // An empty string gives null rather than a padded address.
            Assert.Null(IPMacHelper.GetSortableIP(""));
            Assert.False(IPMacHelper.IsMinOneAdapterRefDetected(null));
            // An empty adapters array counts the same as a null list.
            Assert.False(IPMacHelper.IsMinOneAdapterRefDetected(new Adapter_RefList { adapters = new Adapter_Ref[0] }));
            Assert.False(WLANBssidHelper.Is24GHz(null) || WLANBssidHelper.Is5GHz(null));
        }
    }
}
