using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Fendavel.MSystemHlp.WLAN;
using MCommon.Dialer.HSSession;
using Xunit;

namespace MCommon.Tests
{
    public class HotspotLoginTests : IDisposable
    {
        /// <summary>
        /// Turns each provider callback into a "kind args" string, such as "timer NONE 0", so tests
        /// can match exact texts or count by prefix.
        /// </summary>
        class Recorder : WLanProvider.IProviderEvents
        {
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// Locks the list itself, the same object that TestHosts.Snapshot locks, so ticker
            /// callbacks from other threads can append while a test copies the list.
            /// </summary>
            void Add(string e) { lock (Events) Events.Add(e); }
            /// <summary>
            /// Counts over a copy. For example, Count("sessmanag") counts every session-management
            /// result, and "sessmanag NONE 302" counts only those with that error and lParam.
            /// </summary>
            public int Count(string prefix) { return TestHosts.Snapshot(Events).Count(e => e.StartsWith(prefix)); }
            public void ProviderTimerEvent(WLANERRES error, long lParam) { Add("timer " + error + " " + lParam); }
            public void ProviderSessManagResult(WLANERRES error, long lParam) { Add("sessmanag " + error + " " + lParam); }
            public void ProviderProgressText(string text) { Add("progress " + text); }
            public void LoginFinished(WLANERRES error, bool isPrematurelyAuthenticated) { Add("finished " + error + " " + isPrematurelyAuthenticated); }
            public void HTTPRedirection(string location) { Add("redirect " + location); }
        }

        readonly HotspotGatewayStandIn _gateway = new HotspotGatewayStandIn("http://127.0.0.1:" + TestHosts.FreePort() + "/wispr/", "user", "secret");
        readonly Recorder _events = new Recorder();

        public void Dispose() { _gateway.Dispose(); }

        // The logout URL given here has no session: only the one from the notification logs off.
        WPTMobileWISPr Provider(string startUrl = null)
        {
            // The short keep-alive interval must stay well below the 300-wait in
            // AssertTickerStopped, or a running ticker could go unseen there.
            var auth = new WlanHotspotAuthentication { StartUrl = startUrl ?? _gateway.StartUrl, LogoutUrl = _gateway.LogoffUrl, ProofOfLiveInterval = 100, IsAutomaticLogin = true };
            var provider = new WPTMobileWISPr(_events, auth, auth.StartUrl, auth.LogoutUrl, auth.ProofOfLiveInterval);
            // Every provider returned here has already passed its first step, so tests start at
            // DoAuthenticate or Logout.
            Assert.Equal(WLANERRES.NONE, provider.Go2Authenticate());
            return provider;
        }

        WPTMobileWISPr LoggedIn()
        {
            var provider = Provider();
            Assert.Equal(WLANERRES.NONE, provider.DoAuthenticate("", "", "user", "secret"));
            Assert.Equal(WLANERRES.NONE, provider.ProcessAuthenticateOK());
            return provider;
        }

        /// <summary>
        /// The first sleep lets a tick that was already under way land before the count is taken.
        /// An unchanged count after the second sleep means no tick came in that window.
        /// </summary>
        void AssertTickerStopped()
        {
            Thread.Sleep(250);
            int ticks = _events.Count("sessmanag");
            Thread.Sleep(300);
            Assert.Equal(ticks, _events.Count("sessmanag"));
        }

        [Fact]
        public void RightCredentialsLogIn()
        {
            LoggedIn();
            Assert.True(_gateway.IsLoggedIn);
            var events = TestHosts.Snapshot(_events.Events);
            Assert.Contains("progress auf <Stand-in gateway> in <Loopback>", events);
            Assert.Contains("finished NONE False", events);
            // The login ends with a redirect to the gateway's status page that carries a token.
            Assert.Contains(events, e => e.StartsWith("redirect ") && e.Contains("/wispr/status?token="));
        }

        [Fact]
        public void KeepAliveTicksUntilStopped()
        {
            var provider = LoggedIn();
            Assert.Equal(WLANERRES.NONE, provider.StartSessionManagement());
            Assert.Equal(WLANERRES.NONE, provider.ProcessSessManagOK());
            // Waits until at least three keep-alive ticks with result NONE and lParam 302 have
            // been recorded.
            Assert.True(TestHosts.WaitFor(() => _events.Count("sessmanag NONE 302") >= 3));
            provider.StopAliveTicker();
            AssertTickerStopped();
        }

        [Fact]
        public void LogoutStopsTheTickerAndEndsTheLogin()
        {
            var provider = LoggedIn();
            provider.StartSessionManagement();
            provider.ProcessSessManagOK();
            // Logout must also stop the ticker that session management started.
            Assert.Equal(WLANERRES.NONE, provider.Logout());
            Assert.False(_gateway.IsLoggedIn);
            AssertTickerStopped();
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheGatewaysReply()
        {
            var provider = Provider();
            // A refused login returns this code, and GetAuthenticateError passes on the gateway's
            // own message text.
            Assert.Equal(WLANERRES.TMOBILE_WRONGCREDENTIALS, provider.DoAuthenticate("", "", "user", "wrong"));
            string text;
            provider.GetAuthenticateError(out text);
            Assert.Equal("Invalid user name or password", text);
            Assert.False(_gateway.IsLoggedIn);
        }

        [Fact]
        public void AlreadyLoggedInSendsNoCredentials()
        {
            LoggedIn();
            // A second provider finds the gateway already logged in by the first one.
            var provider = Provider();
            // The wrong password is not refused here, because no credentials are sent.
            Assert.Equal(WLANERRES.NONE, provider.DoAuthenticate("", "", "user", "wrong"));
            // The second LoginFinished argument is True because the session was already
            // authenticated.
            Assert.Contains("finished NONE True", TestHosts.Snapshot(_events.Events));
            Assert.Equal(WLANERRES.NONE, provider.ProcessAuthenticateOK());
        }

        [Fact]
        public void UnreachableGatewayKeepsTheWebStatus()
        {
            // Nothing listens on this second free port, so the connection fails.
            var provider = Provider("http://127.0.0.1:" + TestHosts.FreePort() + "/wispr/start");
            Assert.Equal(WLANERRES.UNEXP_NET_ERR, provider.DoAuthenticate("", "", "user", "secret"));
            // The web exception status from the failed request stays available after the error
            // code has been returned.
            Assert.Equal(WebExceptionStatus.ConnectFailure, provider.GetErrorFromInternet());
        }

        [Fact]
        public void ManualProviderHasNoAuthenticationStep()
        {
            // Works even with an empty authentication object, because the manual provider has no
            // authentication step.
            var provider = new WPTMobManual(_events, new WlanHotspotAuthentication());
            Assert.False(provider.WithAuthentication());
            Assert.Equal(WLANERRES.NONE, provider.Logout());
        }

        [Fact]
        public void RefusedAccessAndUnknownLogoffAreReported()
        {
            // After the logout the gateway answers the login result URL with an error page.
            var loggedOut = LoggedIn();
            loggedOut.Logout();
            Assert.Equal(WLANERRES.NAVIGATE_NOTOK, loggedOut.ProcessAuthenticateOK());
            // With access refused, DoAuthenticate still returns NONE; only ProcessAuthenticateOK
            // reports the refusal.
            _gateway.AccessGranted = false;
            var provider = Provider();
            Assert.Equal(WLANERRES.NONE, provider.DoAuthenticate("", "", "user", "secret"));
            Assert.Equal(WLANERRES.TMOBILE_ACCESSNOTGRANTED, provider.ProcessAuthenticateOK());
            // A fresh provider has never received a notification, so it has only the session-less
            // logout URL and the logout fails.
            Assert.Equal(WLANERRES.STILLCONNECTED, Provider().Logout());
        }

        [Fact]
        public void ParserFindsWisprDataInsideAComment()
        {
            var parser = new TMobileWISPrParser();
            // The WISPr XML sits inside an HTML comment, and the LogoffURL has surrounding spaces
            // and an &amp; entity.
            string page = "<html><!--\n<WISPAccessGatewayParam><AuthenticationReply><MessageType>120</MessageType>"
                + "<ResponseCode>50</ResponseCode><LogoffURL> http://gw/logoff?a=1&amp;b=2 </LogoffURL></AuthenticationReply></WISPAccessGatewayParam>\n--></html>";
            Assert.True(parser.ParseXMLContent(page));
            Assert.Equal(TMobileWISPrParser.EMESSAGETYPE.AUTHENTICATION_NOTIFICATION, parser.GetMessageType());
            Assert.Equal(TMobileWISPrParser.ERESPONSECODE.LOGINSUCCESS, parser.GetResponseCode());
            // The URL comes back trimmed and with the entity decoded.
            Assert.Equal("http://gw/logoff?a=1&b=2", parser.GetLogoffURL());
            // A page without WISPr data returns false and clears the logoff URL from the previous
            // parse.
            Assert.False(parser.ParseXMLContent("<html><body>online</body></html>"));
            Assert.Null(parser.GetLogoffURL());
        }
    }
}
