using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;
using MCommon.MInfraIS2;
using Microsoft.Win32;
using Xunit;

namespace MCommon.Tests
{
    public class InfoClientTests : IDisposable
    {
        readonly InfoServiceStandIn _service = new InfoServiceStandIn();
        readonly ServiceHost _host;
        readonly MInfraISClientInfoCBImpl _cbImpl;
        readonly MInfraISClientInfoMain _main;
        readonly MInfraISClientInfo _info;

        public InfoClientTests()
        {
            string address = "http://127.0.0.1:" + TestHosts.FreePort() + "/info";
            _host = _service.Open(address);
            _cbImpl = new MInfraISClientInfoCBImpl(new MInfraISServiceWatcher(address));
            _main = new MInfraISClientInfoMain(_cbImpl);
            _info = new MInfraISClientInfo(_cbImpl, _main);
        }

        public void Dispose()
        {
            _info.Dispose();
            _host.Close();
        }

        /// <summary>Calls the handler that MInfraISClientInfo subscribed, as the system would.</summary>
        void Raise(string handler, EventArgs args)
        {
            // The sender is null and args are passed as given. A handler name that does not match
            // a private instance method makes GetMethod return null, and Invoke then throws
            // NullReferenceException.
            typeof(MInfraISClientInfo).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_info, new object[] { null, args });
        }

        /// <summary>
        /// Returns n default-constructed instances of T.
        /// </summary>
        static T[] Many<T>(int n) where T : new() { return Enumerable.Range(0, n).Select(i => new T()).ToArray(); }

        /// <summary>
        /// Gives each of the ten list types n entries. IPMac entries get DNSName "fritz.box" and
        /// BSSID entries get channel 36, so the helper checks in the first test have data to match.
        /// </summary>
        void SetLists(int n)
        {
            _service.SetList(Many<CMIOB_Adapter>(n));
            _service.SetList(Enumerable.Range(0, n).Select(i => new CMIOB_IPMac { DNSName = "fritz.box" }).ToArray());
            _service.SetList(Many<CMIOB_Connection>(n));
            _service.SetList(Many<CMIOB_TR64Router>(n));
            _service.SetList(Many<CMIOB_RASEntry>(n));
            _service.SetList(Enumerable.Range(0, n).Select(i => new CMIOB_WLanBssid { ChannelList = new uint[] { 36 } }).ToArray());
            _service.SetList(Many<CMIOB_WLanProfile>(n));
            _service.SetList(Many<CMIOB_ComputerExtended>(n));
            _service.SetList(Many<CMIOB_UPnPDevice>(n));
            _service.SetList(Many<CMIOB_MedienCenter>(n));
        }

        IEnumerable<int> Counts()
        {
            // Same order as SetLists. ToList reads every getter at once, so the counts show the
            // state at the call and not at a later enumeration.
            var getters = new Func<Array>[] { _info.GetAdapterList, _info.GetIPMacObjects, _info.GetConnectionObjects, _info.GetTR64RouterObjects,
                _info.GetRASEntryObjects, _info.GetWLanBssidObjects, _info.GetWLanProfileObjects, _info.GetComputerExtendedObjects,
                _info.GetUPnPDeviceObjects, _info.GetMedienCenterObjects };
            return getters.Select(get => get().Length).ToList();
        }

        [Fact]
        public void ListsComeFromTheServiceOrTheShadowLists()
        {
            SetLists(1);
            Assert.All(Counts(), n => Assert.Equal(1, n));
            Assert.True(Helper.IPMacHelper.IsFritzBox(_info.GetIPMacObjects()[0]));
            Assert.True(Helper.WLANBssidHelper.Is5GHz(_info.GetWLanBssidObjects()[0]));

            _cbImpl.UseShadowLists = true;
            // The first read after enabling shadow lists fills them from the service.
            SetLists(2);
            Assert.All(Counts(), n => Assert.Equal(2, n));
            SetLists(3);
            // The service now holds 3 entries, but reads still return the 2 held in the shadow
            // lists.
            Assert.All(Counts(), n => Assert.Equal(2, n));
            _cbImpl.SyncListLost();
            // SyncListLost makes the next reads fetch from the service again, so all ten return 3.
            Assert.All(Counts(), n => Assert.Equal(3, n));
        }

        [Fact]
        public void PreferenceChangeSendsThisMachinesProxy()
        {
            _info.ClientGuid = Guid.NewGuid();
            // Returns null if no proxy was sent for this client, or "none" if one was sent with a
            // null ProxyServer. Locks UserProxies because the service fills it on another thread.
            Func<string> sent = () => { lock (_service.UserProxies) return _service.UserProxies.ContainsKey(_info.ClientGuid) ? _service.UserProxies[_info.ClientGuid].ProxyServer ?? "none" : null; };
            // Relies on the client taking its proxy from the http_proxy environment variable when
            // the preference-change event fires.
            Environment.SetEnvironmentVariable("http_proxy", "http://proxy.example:3128");
            Raise("SystemEvents_UserPreferenceChanged", new UserPreferenceChangedEventArgs(UserPreferenceCategory.General));
            Assert.True(TestHosts.WaitFor(() => sent() == "http://proxy.example:3128"));
            Environment.SetEnvironmentVariable("http_proxy", null);
            Raise("SystemEvents_UserPreferenceChanged", new UserPreferenceChangedEventArgs(UserPreferenceCategory.General));
            Assert.True(TestHosts.WaitFor(() => sent() == "none"));
        }

        [Fact]
        public void SuspendStopsTheScanAndResumeRestartsItLater()
        {
            var signals = new List<string>();
            _cbImpl.PowerEvent += (sender, e) => { lock (signals) signals.Add(e.SignalTyp + " " + e.Data); };
            _main.SelectMask(5);
            _main.StartScan(2, "/data");
            Raise("SystemEvents_PowerModeChanged", new PowerModeChangedEventArgs(PowerModes.Suspend));
            // Suspend gives exactly one signal and stops the scan started just before.
            Assert.Equal(new[] { "PowerModeChanged Suspend" }, signals);
            Assert.False(_service.IsScanning);

            _cbImpl.UseShadowLists = true;
            SetLists(1);
            // Reads once, so the shadow lists hold 1 entry each before the service changes to 2.
            Counts();
            SetLists(2);
            var clock = Stopwatch.StartNew();
            Raise("SystemEvents_PowerModeChanged", new PowerModeChangedEventArgs(PowerModes.Resume));
            // On resume the lists are refreshed from the service within 2 seconds.
            Assert.True(TestHosts.WaitFor(() => Counts().All(n => n == 2), 2));
            // The resume signal has not been raised yet when the lists are already refreshed.
            Assert.Single(TestHosts.Snapshot(signals));
            Assert.True(TestHosts.WaitFor(() => _service.IsScanning, 10));
            // The scan restarts between 5.5 and 9 seconds after resume, not at once.
            Assert.InRange(clock.ElapsedMilliseconds, 5500, 9000);
            Assert.Equal("PowerModeChanged Resume", TestHosts.Snapshot(signals).Last());
            // The restarted scan reuses the mask, priority and data path from before the suspend.
            Assert.Equal("5 2 /data", _service.Mask + " " + _service.Prio + " " + _service.ClientDataRootPath);
        }

        [Fact]
        public void ResettingInfoDisposesTheClient()
        {
            var first = _info.Info;
            _info.Info = null;
            // Setting Info to null closes the old client, and the next get builds a new one.
            Assert.Equal(CommunicationState.Closed, first.State);
            Assert.NotSame(first, _info.Info);
        }
    }
}
