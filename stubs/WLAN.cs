/*
 * Stand-in for Fendavel.MSystemHlp.WLAN (the maker's helper library): the WLAN and hotspot result
 * codes and states, the hotspot authentication data, the keep-alive ticker's event interface and
 * the base class of the hotspot login providers.
 */
using System;
using System.Net;
using Fendavel.MSystemHlp.Web;

namespace Fendavel.MSystemHlp.WLAN
{
    public enum WLANERRES
    {
        NONE = 0,
        NOTCONNECTED,
        STILLCONNECTED,
        NAVIGATE_NOTOK,
        UNEXP_NET_ERR,
        PROVIDERHTTPSCERTEXPINVAL,
        TMOBILE_WRONGCREDENTIALS,
        TMOBILE_ACCESSNOTGRANTED,
        WPAX_INCOMPATIBLE_SETTINGS,
    }

    public enum WLANCONNSTATE
    {
        undef = 0,
        CONNECTING,
        CONNECTED,
        DISCONNECTING,
        DISCONNECTED,
    }

    public enum CONNINTERNAL_LEVEL
    {
        INFO = 0,
    }

    /// <summary>
    /// What a hotspot login needs: the start and logout URLs, the proof-of-live interval of the
    /// keep-alive ticker in milliseconds, and whether the login runs automatically (WISPr) or by hand.
    /// </summary>
    public class WlanHotspotAuthentication
    {
        public String StartUrl { get; set; }
        public String LogoutUrl { get; set; }
        public Int32 ProofOfLiveInterval { get; set; }
        public Boolean IsAutomaticLogin { get; set; }
    }

    public class WlanAliveTicker
    {
        public abstract class TickerEvents
        {
            public enum ETICKEVENTS
            {
                Ticker_NavError,
                Ticker_InetError,
                Ticker_OnTimerResult,
                Ticket2Gateway_NavError,
                Ticket2Gateway_InetError,
                Ticket2Gateway_OnTimerResult,
            }

            public abstract WLANERRES OnTickerEvent(ETICKEVENTS eEvent, WLANERRES wParam, Int64 lParam);
            public abstract WLANERRES StopAliveTicker();
        }
    }

    /// <summary>
    /// Base of the hotspot login providers. Every step defaults to NONE without authentication, for
    /// a provider whose login is made by hand; the Signal helpers pass on to the provider's events.
    /// </summary>
    public abstract class WLanProvider : WlanAliveTicker.TickerEvents
    {
        public interface IProviderEvents
        {
            void ProviderTimerEvent(WLANERRES error, Int64 lParam);
            void ProviderSessManagResult(WLANERRES error, Int64 lParam);
            void ProviderProgressText(String text);
            void LoginFinished(WLANERRES error, Boolean isPrematurelyAuthenticated);
            void HTTPRedirection(String location);
        }

        private readonly IProviderEvents m_providerEvents;
        private String m_redirectURL2DoAuthenticate;
        protected HttpSession m_session;
        protected WebExceptionStatus m_dwErrorFromInternet = WebExceptionStatus.Success;

        protected WLanProvider(IProviderEvents providerEvents, WlanHotspotAuthentication hotspotAuth)
        {
            m_providerEvents = providerEvents;
        }

        public virtual Boolean WithAuthentication()
        {
            return false;
        }

        public virtual WLANERRES Go2Authenticate()
        {
            return WLANERRES.NONE;
        }

        public virtual WLANERRES DoAuthenticate(String psecstrUser, String psecstrPwd, String psecstrWebUser, String psecstrWebPassword)
        {
            return WLANERRES.NONE;
        }

        public virtual WLANERRES ProcessAuthenticateOK()
        {
            return WLANERRES.NONE;
        }

        public virtual WLANERRES StartSessionManagement()
        {
            return WLANERRES.NONE;
        }

        public virtual WLANERRES ProcessSessManagOK()
        {
            return WLANERRES.NONE;
        }

        public virtual WLANERRES GetAuthenticateError(out String strErr)
        {
            strErr = null;
            return WLANERRES.NONE;
        }

        public abstract WLANERRES Logout();

        public override WLANERRES OnTickerEvent(ETICKEVENTS eEvent, WLANERRES wParam, Int64 lParam)
        {
            return wParam;
        }

        public override WLANERRES StopAliveTicker()
        {
            return WLANERRES.NONE;
        }

        public WebExceptionStatus GetErrorFromInternet()
        {
            return m_dwErrorFromInternet;
        }

        protected void SetRedirectURL2DoAuthenticate(String url)
        {
            m_redirectURL2DoAuthenticate = url;
        }

        protected String GetRedirectURL2DoAuthenticate()
        {
            return m_redirectURL2DoAuthenticate;
        }

        protected void SignalProviderTimerEvent(WLANERRES error, Int64 lParam)
        {
            m_providerEvents.ProviderTimerEvent(error, lParam);
        }

        protected void SignalProviderSessManagResult(WLANERRES error, Int64 lParam)
        {
            m_providerEvents.ProviderSessManagResult(error, lParam);
        }

        protected void SignalProviderProgressText(String text)
        {
            m_providerEvents.ProviderProgressText(text);
        }

        protected void SignalLoginFinished(WLANERRES error, Boolean isPrematurelyAuthenticated)
        {
            m_providerEvents.LoginFinished(error, isPrematurelyAuthenticated);
        }

        protected void SignalHTTPRedirection(String location)
        {
            m_providerEvents.HTTPRedirection(location);
        }
    }
}
