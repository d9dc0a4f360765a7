/*
 * Exercises the dialers reached through Connecting. The Ras and WLan dialers run against an entry
 * and an adapter registered with RasDevice and WlanDevice. The TMobile hotspot dialer, its engine
 * and TMobileHSSession run against a local HTTP gateway in _gateway, built with the credentials
 * user and secret. EngineRecorder and SessionObserver turn each callback into a string, and
 * because dialing reports on other threads, the tests wait for a string through TestHosts.WaitFor
 * instead of reading it at once. xUnit builds a new instance per test, so each test has its own
 * gateway and recorder, while the static dialers and session on Connecting are shared, which is
 * why Dispose clears the session. Private engine fields are read by reflection to drive the login
 * stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.Ras;
using Fendavel.MSystemHlp.WLAN;
using MCommon.Dialer;
using MCommon.Dialer.HSSession;
using Xunit;

namespace MCommon.Tests
{
    /// <summary>
    /// Turns every IEngineCallback call into one "Type text" string, which the tests match
    /// verbatim; for example, SignalOnlineStateChanged from the Ras engine with ONLINE and S_OK
    /// becomes "Ras ONLINE S_OK".
    /// </summary>
    class EngineRecorder : IEngineCallback
    {
        /// <summary>
        /// Appended from the engines' threads under a lock on this list.
        /// </summary>
        public readonly List<string> Events = new List<string>();
        void Add(DialerEngineType type, string e) { lock (Events) Events.Add(type + " " + e); }
        /// <summary>
        /// Returns what TestHosts.WaitFor returns for the exact string, checked against a snapshot
        /// of Events, so Assert.True on it fails if the event never arrives.
        /// </summary>
        public bool WaitFor(string e) { return TestHosts.WaitFor(() => TestHosts.Snapshot(Events).Contains(e)); }
        public void AppendProtokoll(DialerEngineType Type, string Titel, string Value) { Add(Type, "protocol " + Titel); }
        public void SetError(DialerEngineType Type, SystemErrorCodes error) { Add(Type, "error " + error); }
        public void SendProgressMsg(DialerEngineType Type, DialState eState) { Add(Type, "progress " + eState); }
        public void SendProgressText(DialerEngineType Type, string pszProgressMsg) { Add(Type, "text " + pszProgressMsg); }
        public void SignalProgressDialNumbernName(DialerEngineType Type, string number, string device) { Add(Type, "number " + number); }
        /// <summary>
        /// Only the state and DialError are kept and lDialResult is dropped, so the online-state
        /// strings end in the DialError name, such as S_OK.
        /// </summary>
        public void SignalOnlineStateChanged(DialerEngineType Type, OnlineState eOnlineState, DialError DialError, DialResult lDialResult) { Add(Type, eOnlineState + " " + DialError); }
        public void SignalDialStateChanged(DialerEngineType Type, DialState eDialState) { Add(Type, "dialstate " + eDialState); }
        public void SignalSubentryStateChanged(DialerEngineType Type, SubEntryState eSubentryState) { Add(Type, "subentry " + eSubentryState); }
        public void ResetDialCOMError(DialerEngineType Type) { Add(Type, "reset"); }
        public void SetDialCOMError(DialerEngineType Type, DialError error) { Add(Type, "comerror " + error); }
        /// <summary>
        /// Of the progress text only the token is kept; the three strings are dropped.
        /// </summary>
        public void SignalProgressText(DialerEngineType Type, string token, string str1, string str2, string str3) { Add(Type, "token " + token); }
    }

    /// <summary>
    /// Records each session state as "state error", such as "CONNECTED NONE" or "DISCONNECTED
    /// TMOBILE_WRONGCREDENTIALS".
    /// </summary>
    class SessionObserver : IDialerSessionCallback
    {
        public readonly List<string> States = new List<string>();
        public void SessionStateChanged(WLANCONNSTATE eState, WLANERRES lError) { lock (States) States.Add(eState + " " + lError); }
        public bool WaitFor(string state) { return TestHosts.WaitFor(() => TestHosts.Snapshot(States).Contains(state)); }
    }

    public class DialingTests : IDisposable
    {
        /// <summary>
        /// Static, so every test instance registers the same GUID; the WLan test expects this
        /// registration's addresses .20 and .1 back from GetIPaddresses.
        /// </summary>
        static readonly Guid Adapter = Guid.NewGuid();
        /// <summary>
        /// A logout on a port from TestHosts.FreePort with nothing else listening is also used
        /// below to provoke a network error.
        /// </summary>
        readonly HotspotGatewayStandIn _gateway = new HotspotGatewayStandIn("http://127.0.0.1:" + TestHosts.FreePort() + "/wispr/", "user", "secret");
        readonly EngineRecorder _rec = new EngineRecorder();
        readonly SessionObserver _observer = new SessionObserver();

        public DialingTests()
        {
            WlanDevice.AddAdapter(Adapter, IPAddress.Parse("192.168.5.20"), IPAddress.Parse("192.168.5.1"), "home", "Telekom");
        }

        /// <summary>
        /// Runs after each test; clearing the static session makes the next read of
        /// Connecting.TMobileHSSession give a new session with no observers or login from this
        /// test.
        /// </summary>
        public void Dispose()
        {
            Connecting.TMobileHSSession = null;
            _gateway.Dispose();
        }

        /// <summary>
        /// Automatic login with a one-minute proof-of-live interval (60000 ms); the logout URL can
        /// be swapped to steer what a hangup's logout meets.
        /// </summary>
        WlanHotspotAuthentication Auth(string logoutUrl = null)
        {
            return new WlanHotspotAuthentication { StartUrl = _gateway.StartUrl, LogoutUrl = logoutUrl ?? _gateway.LogoffUrl, ProofOfLiveInterval = 60000, IsAutomaticLogin = true };
        }

        /// <summary>
        /// Points the TMobile dialer at the registered adapter and at the profile and credentials
        /// the gateway accepts.
        /// </summary>
        DialParameter HotspotDial()
        {
            return new DialParameter { ProfileName = "Telekom", WLanGuid = Adapter, EMailUser = "user", EMailKennwort = "secret", HotspotAuth = Auth() };
        }

        [Fact]
        public void RasDialsAndHangsUpAnEntry()
        {
            RasDevice.AddEntry("office", IPAddress.Parse("10.0.0.2"), IPAddress.Parse("10.0.0.1"));
            // After the dialer is set to null, the next read has no connection, so GetIPaddresses
            // fails with ERROR_INVALID_ADDRESS until the dial.
            Connecting.RasDialer = null;
            IPAddress client, server;
            Assert.Equal(SystemErrorCodes.ERROR_INVALID_ADDRESS, Connecting.RasDialer.GetIPaddresses(out client, out server));
            Assert.False(Connecting.RasDialer.Dial(new DialParameter { ProfileName = "office" }, _rec).HasDialError);
            Assert.Contains("Ras ONLINE S_OK", _rec.Events);
            Assert.Equal(SystemErrorCodes.ERROR_SUCCESS, Connecting.RasDialer.GetIPaddresses(out client, out server));
            Assert.Equal("10.0.0.2 10.0.0.1", client + " " + server);

            string protocol = Path.GetTempFileName();
            Assert.Equal(SystemErrorCodes.ERROR_SUCCESS, Connecting.RasHangup("office", protocol).error);
            // Filtering on "S_OK" leaves only the online-state events, so this pins their order
            // through dial and hangup.
            Assert.Equal(new[] { "Ras ONLINE S_OK", "Ras DISCONNECTING S_OK", "Ras OFFLINE S_OK" }, _rec.Events.Where(e => e.EndsWith("S_OK")));
            Assert.Contains("Ras Hangup : office : ERROR_SUCCESS", File.ReadAllText(protocol));
            // A second hangup of an entry that is no longer connected gives ERROR_NO_CONNECTION,
            // and the recorder's last event is that error; a null protocol path is accepted.
            Assert.Equal(SystemErrorCodes.ERROR_NO_CONNECTION, Connecting.RasHangup("office", null).error);
            Assert.Equal("Ras error ERROR_NO_CONNECTION", _rec.Events.Last());
        }

        [Fact]
        public void WLanConnectsAndDisconnectsAProfile()
        {
            // Dial returns at once without a dial error; ONLINE comes later from another thread,
            // hence the wait.
            Assert.False(Connecting.WLanDialer.Dial(new DialParameter { ProfileName = "home", WLanGuid = Adapter }, _rec).HasDialError);
            Assert.True(_rec.WaitFor("WLanHS ONLINE S_OK"));
            IPAddress adapter, gateway;
            Assert.Equal(SystemErrorCodes.ERROR_SUCCESS, Connecting.WLanDialer.GetIPaddresses(out adapter, out gateway));
            Assert.Equal("192.168.5.20 192.168.5.1", adapter + " " + gateway);
            Connecting.WLanDialHangup(Adapter, "home", null);
            Assert.True(_rec.WaitFor("WLanHS OFFLINE S_OK"));
        }

        [Fact]
        public void TMobileDialWithoutProfileIsRefused()
        {
            // A DialParameter without ProfileName is refused at once, with ERROR_INVALID_PARAMETER
            // mapped to IFT_E_PARAMERROR.
            DialResult result = Connecting.TMobileDialer.Dial(new DialParameter(), _rec);
            Assert.Equal(SystemErrorCodes.ERROR_INVALID_PARAMETER, result.error);
            Assert.Equal(DialError.IFT_E_PARAMERROR, result.DialError);
        }

        [Fact]
        public void TMobileDialRunsTheWlanStageThroughTheFilter()
        {
            Assert.False(Connecting.TMobileDialer.Dial(HotspotDial(), _rec).HasDialError);
            // The WLAN engine's progress reaches the caller as TMobileHS; its ONLINE goes to the
            // T-Mobile engine, whose adapter look-up throws on this host without ending the process.
            Assert.True(_rec.WaitFor("TMobileHS progress Connected"));
            // Any WLanHS event would mean the inner WLAN engine reported to the caller directly
            // instead of through the filter.
            Assert.DoesNotContain(_rec.Events, e => e.StartsWith("WLanHS"));
        }

        [Fact]
        public void TMobileBreakCancels()
        {
            Connecting.TMobileDialer.Dial(HotspotDial(), _rec);
            // A break right after Dial, while the WLAN stage runs, returns ERROR_CANCELLED in
            // WLanResult and also reaches the caller as a TMobileHS error event.
            Assert.Equal(SystemErrorCodes.ERROR_CANCELLED, Connecting.TMobileDialer.Break().WLanResult);
            Assert.Contains("TMobileHS error ERROR_CANCELLED", _rec.Events);
            // A break in the login stage sets the break event; a redial after it still logs in.
            Connecting.TMobileDialer.Dial(HotspotDial(), _rec);
            // Reads the engine's private _DialState by reflection and compares its name, so the
            // break below lands in the login stage.
            Assert.True(TestHosts.WaitFor(() => EngineField("_DialState").ToString() == "TMobileLogin"));
            Connecting.TMobileDialer.Break();
            StartLogin("secret");
            Assert.True(_rec.WaitFor("TMobileHS ONLINE S_OK"));
        }

        /// <summary>
        /// Reads the private _engine field declared on MCommon.Dialer.Dialer from the shared
        /// TMobileDialer; if that field is renamed, GetField returns null and the call throws
        /// NullReferenceException.
        /// </summary>
        object Engine() { return typeof(MCommon.Dialer.Dialer).GetField("_engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Connecting.TMobileDialer); }

        /// <summary>
        /// GetField with NonPublic and Instance searches the engine's runtime type only, so a
        /// private field declared on a base class of the engine is not found.
        /// </summary>
        object EngineField(string name)
        {
            var engine = Engine();
            return engine.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
        }

        /// <summary>
        /// Dials, and makes the session's Connect call that this host's adapter look-up stops.
        /// </summary>
        void StartLogin(string password)
        {
            Connecting.TMobileDialer.Dial(HotspotDial(), _rec);
            Assert.True(_rec.WaitFor("TMobileHS progress Connected"));
            var engine = Engine();
            // Binds the engine's own method tmobHS_cbfunc_t as the session callback, so the
            // session's reports reach the engine as in a dial; CreateDelegate throws if no method
            // of that name matches the delegate.
            var callback = (TMobileHSSession.tmobHS_cbfunc_t)Delegate.CreateDelegate(typeof(TMobileHSSession.tmobHS_cbfunc_t), engine, "tmobHS_cbfunc_t");
            // Passing the engine's break event lets Break on the dialer reach this login.
            var breakEvent = (ManualResetEvent)EngineField("_BreakEvent");
            Connecting.TMobileHSSession.Connect(IntPtr.Zero, callback, breakEvent, "tmobile", "user", password, Auth());
        }

        [Fact]
        public void TMobileLoginStageTurnsSessionStatesIntoOnlineStates()
        {
            StartLogin("secret");
            Assert.True(_rec.WaitFor("TMobileHS ONLINE S_OK"));
            // The recorder still holds the first login's events, so the asserts look for events
            // that only the refused login produces.
            StartLogin("wrong");
            Assert.True(_rec.WaitFor("TMobileHS OFFLINE IFT_E_DIAL_TMOBILE_WRONGCREDENTIALS"));
            Assert.Contains("TMobileHS comerror IFT_E_DIAL_TMOBILE_WRONGCREDENTIALS", _rec.Events);
            WebExceptionStatus status;
            string text;
            Connecting.TMobileDialer.GetLastErrorExtInfo(out status, out text);
            // GetLastErrorExtInfo on the dialer gives the same text that the session reports for a
            // refused login.
            Assert.Equal("Invalid user name or password", text);
        }

        [Fact]
        public void TMobileHangupLogsOutTheSession()
        {
            StartLogin("secret");
            Assert.True(_rec.WaitFor("TMobileHS ONLINE S_OK"));
            Assert.True(_gateway.IsLoggedIn);
            // Hangup by adapter GUID and profile name logs out at the gateway and returns
            // WLANERRES.NONE.
            Assert.Equal(WLANERRES.NONE, Connecting.TMobileHSHangup(Adapter, "Telekom", null).TMobileHSResult);
            Assert.False(_gateway.IsLoggedIn);
            // Distinct collapses states reported more than once, and the expected array then
            // requires DISCONNECTING before OFFLINE.
            var states = TestHosts.Snapshot(_rec.Events).Where(e => e.Contains("DISCONNECTING") || e.Contains("OFFLINE")).ToList();
            Assert.Equal(new[] { "TMobileHS DISCONNECTING S_OK", "TMobileHS OFFLINE S_OK" }, states.Distinct());
        }

        [Fact]
        public void SessionLogsInReportsAndLogsOut()
        {
            // With the session cleared, GetTMobileDialerSession gives null and
            // Link2TMobileObserver returns false; reading TMobileHSSession creates one, and after
            // that both succeed with that same object.
            Connecting.TMobileHSSession = null;
            Assert.Null(Connecting.GetTMobileDialerSession());
            Assert.False(Connecting.Link2TMobileObserver(_observer));
            TMobileHSSession session = Connecting.TMobileHSSession;
            Assert.Same(session, Connecting.GetTMobileDialerSession());
            Assert.True(Connecting.Link2TMobileObserver(_observer));

            var reported = new List<string>();
            // Records the report type, wparam read as a WLANCONNSTATE, and lparam; the callback
            // returns 1 to the session.
            session.Connect(IntPtr.Zero, (h, type, wparam, lparam) => { lock (reported) reported.Add(type + " " + (WLANCONNSTATE)wparam + " " + lparam); return 1; },
                new ManualResetEvent(false), "tmobile", "user", "secret", Auth());
            Assert.True(_observer.WaitFor("CONNECTED NONE"));
            Assert.Contains("WLANCONNEVENT CONNECTED NONE", TestHosts.Snapshot(reported));
            // Besides the state events, the session sends WLANCONNINTERNAL reports carrying text,
            // and one of them must contain this string.
            Assert.Contains(TestHosts.Snapshot(reported), r => r.StartsWith("WLANCONNINTERNAL") && r.Contains("Stand-in gateway"));
            Assert.Equal(WLANERRES.NONE, session.Hangup(IntPtr.Zero));
            Assert.False(_gateway.IsLoggedIn);
        }

        [Fact]
        public void SessionReportsARefusedLogin()
        {
            TMobileHSSession session = Connecting.TMobileHSSession;
            session.Attach(_observer);
            // Attach links the observer directly; a null callback and a null break event are both
            // accepted by Connect.
            session.Connect(IntPtr.Zero, null, null, "tmobile", "user", "wrong", Auth());
            Assert.True(_observer.WaitFor("DISCONNECTED TMOBILE_WRONGCREDENTIALS"));
            WebExceptionStatus status;
            string text;
            session.GetLastErrorExtInfo(out status, out text);
            Assert.Equal("Invalid user name or password", text);
        }

        [Fact]
        public void BreakEventStopsALogin()
        {
            TMobileHSSession session = Connecting.TMobileHSSession;
            session.Attach(_observer);
            // A break event that is already set stops the login before it reaches the gateway, so
            // the session ends DISCONNECTED with NONE.
            session.Connect(IntPtr.Zero, null, new ManualResetEvent(true), "tmobile", "user", "secret", Auth());
            Assert.True(_observer.WaitFor("DISCONNECTED NONE"));
            Assert.False(_gateway.IsLoggedIn);
        }

        /// <summary>
        /// Each case logs in with wrong credentials and a different logout URL, then checks how an
        /// engine's Hangup maps the logout result: the gateway's logoff URL gives
        /// IFT_E_DIAL_TMOBILE_SYSERROR, the start URL with an extra character gives
        /// IFT_E_DIAL_NAVIGATE_NOTOK, and a free port gives IFT_E_DIAL_TMOBILE_OTHER.
        /// </summary>
        [Fact]
        public void HangupMapsTheLogoutResultToADialError()
        {
            var cases = new Dictionary<string, DialError>
            {
                { _gateway.LogoffUrl, DialError.IFT_E_DIAL_TMOBILE_SYSERROR },
                { _gateway.StartUrl + "x", DialError.IFT_E_DIAL_NAVIGATE_NOTOK },
                { "http://127.0.0.1:" + TestHosts.FreePort() + "/", DialError.IFT_E_DIAL_TMOBILE_OTHER },
            };
            foreach (var c in cases)
            {
                // A new session per case keeps the observer's states and the logout URL to this
                // case only.
                Connecting.TMobileHSSession = null;
                var observer = new SessionObserver();
                Connecting.TMobileHSSession.Attach(observer);
                Connecting.TMobileHSSession.Connect(IntPtr.Zero, null, null, "tmobile", "user", "wrong", Auth(c.Key));
                Assert.True(observer.WaitFor("DISCONNECTED TMOBILE_WRONGCREDENTIALS"));
                // A new engine that never dialed still returns the mapped error, which shows that
                // Hangup works on the shared session's logout.
                IDialerEngine engine = new TMobileHSDialEngine(_rec, "t");
                Assert.Equal(c.Value, engine.Hangup().DialError);
                Assert.Contains("TMobileHS comerror " + c.Value, _rec.Events);
            }
        }

        [Fact]
        public void PreCheckWithoutStartIsAnInvalidHandle()
        {
            // An engine that was never started fails the pre-check with ERROR_INVALID_HANDLE even
            // with a profile name, given IntPtr.Zero as the handle.
            IDialerEngine engine = new TMobileHSDialEngine(_rec, "t");
            DialResult result = engine.PreCheckDialParam(new DialParameter { ProfileName = "Telekom" }, IntPtr.Zero);
            Assert.Equal(SystemErrorCodes.ERROR_INVALID_HANDLE, result.error);
            Assert.Equal(DialError.IFT_E_PARAMERROR, result.DialError);
        }
    }
}
