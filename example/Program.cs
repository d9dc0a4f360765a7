/*
 * The library as a caller uses it, with the stand-ins from stubs/ on this machine: it reads the
 * info service's device and BSSID lists, classifies them, then dials and hangs up a RAS entry and
 * prints what the callbacks reported.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Fendavel.MInfraIS2;
using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.Ras;
using MCommon.Dialer;
using MCommon.Helper;
using MCommon.MInfraIS2;

namespace MCommon.Example
{
    /// <summary>
    /// Program is the IEngineCallback handed to the dialer, so every report of the RAS engine ends
    /// up as one console line through Print.
    /// </summary>
    class Program : IEngineCallback
    {
        static int Main()
        {
            // Port 0 lets the operating system choose a free loopback port. The port is read from
            // LocalEndpoint and put into the service address, and the listener is stopped at once
            // so the port is free again for the service host.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/info";
            listener.Stop();

            var service = new InfoServiceStandIn();
            // Each device sets only one of DNSName and NBName, and the other stays null. The
            // device line below concatenates both, so only the set name shows.
            service.SetList(new CMIOB_IPMac { DNSName = "fritz.box" }, new CMIOB_IPMac { NBName = "LG-NAS-01" }, new CMIOB_IPMac { DNSName = "Speedphone700-1" });
            // The second BSSID lists two channels, 36 and 40, but the loop below prints only the
            // first entry of each ChannelList.
            service.SetList(new CMIOB_WLanBssid { ChannelList = new uint[] { 6 } }, new CMIOB_WLanBssid { ChannelList = new uint[] { 36, 40 } });
            // The host is opened at the address before the client is built, because the client's
            // Get calls below reach the service at that same address.
            ServiceHost host = service.Open(address);

            var cbImpl = new MInfraISClientInfoCBImpl(new MInfraISServiceWatcher(address));
            // The using block disposes the client before host.Close runs, so the client is
            // finished before the service goes away.
            using (var info = new MInfraISClientInfo(cbImpl, new MInfraISClientInfoMain(cbImpl)))
            {
                foreach (CMIOB_IPMac device in info.GetIPMacObjects())
                    Console.WriteLine("device {0}{1}: FRITZ!Box {2}, LG NAS {3}, Speedphone 700 {4}", device.DNSName, device.NBName,
                        IPMacHelper.IsFritzBox(device), IPMacHelper.IsLGNAS(device), IPMacHelper.IsSpeedphone700(device));
                foreach (CMIOB_WLanBssid bssid in info.GetWLanBssidObjects())
                    Console.WriteLine("BSSID on channel {0}: 2.4 GHz {1}, 5 GHz {2}", bssid.ChannelList[0], WLANBssidHelper.Is24GHz(bssid), WLANBssidHelper.Is5GHz(bssid));
            }
            host.Close();

            // The phonebook entry "Office" is added with its client and server addresses before
            // dialling, because the RAS engine dials and hangs up an entry only by its profile
            // name.
            RasDevice.AddEntry("Office", IPAddress.Parse("10.0.0.2"), IPAddress.Parse("10.0.0.1"));
            // A new Program instance is passed as the callback, so the dial's progress, state and
            // protocol reports print as indented callback lines before the dial result line.
            DialResult dial = Connecting.RasDialer.Dial(new DialParameter { ProfileName = "Office" }, new Program());
            IPAddress client, server;
            // The two addresses are read only after Dial has returned, once the engine has kept
            // what the RAS dial reported.
            Connecting.RasDialer.GetIPaddresses(out client, out server);
            Console.WriteLine("dialled: {0}, client {1}, server {2}", dial.error, client, server);
            // Null is passed as the callback for the hangup, and only the error field of the
            // returned DialResult is printed.
            Console.WriteLine("hung up: {0}", Connecting.RasHangup("Office", null).error);
            // The exit code is 0 whatever the dial or hangup returned.
            return 0;
        }

        /// <summary>
        /// Every callback goes through Print, so each line starts with two spaces and the engine
        /// type, which marks it apart from the result lines.
        /// </summary>
        static void Print(DialerEngineType type, string what)
        {
            Console.WriteLine("  callback {0}: {1}", type, what);
        }

        public void AppendProtokoll(DialerEngineType Type, string Titel, string Value) { Print(Type, "protocol " + Titel + " " + Value); }
        public void SetError(DialerEngineType Type, SystemErrorCodes error) { Print(Type, "error " + error); }
        public void SendProgressMsg(DialerEngineType Type, DialState eState) { Print(Type, "progress " + eState); }
        public void SendProgressText(DialerEngineType Type, string pszProgressMsg) { Print(Type, pszProgressMsg); }
        public void SignalProgressDialNumbernName(DialerEngineType Type, string pcConnectionNumber, string psRASDeviceName) { Print(Type, "dialling " + pcConnectionNumber + " on " + psRASDeviceName); }
        /// <summary>
        /// Only the state and the dial error are printed; lDialResult is ignored.
        /// </summary>
        public void SignalOnlineStateChanged(DialerEngineType Type, OnlineState eOnlineState, DialError DialError, DialResult lDialResult) { Print(Type, eOnlineState + " " + DialError); }
        public void SignalDialStateChanged(DialerEngineType Type, DialState eDialState) { Print(Type, "dial state " + eDialState); }
        public void SignalSubentryStateChanged(DialerEngineType Type, SubEntryState eSubentryState) { Print(Type, "subentry " + eSubentryState); }
        public void ResetDialCOMError(DialerEngineType Type) { Print(Type, "error reset"); }
        public void SetDialCOMError(DialerEngineType Type, DialError error) { Print(Type, "dial error " + error); }
        public void SignalProgressText(DialerEngineType Type, string IDS_Progress_Token, string str1, string str2, string str3) { Print(Type, IDS_Progress_Token + " " + str1 + " " + str2 + " " + str3); }
    }
}
