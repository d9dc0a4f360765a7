/*
 * Keep-alive of a hotspot login: a timer calls the ticker URL over the provider's HttpSession at
 * the proof-of-live interval and reports each result to the provider's OnTickerEvent.
 */
using System;
using System.Net;
using System.Threading;
using Fendavel.MSystemHlp.Web;
using Fendavel.MSystemHlp.WLAN;

namespace MCommon.Dialer.HSSession
{
    class TMobileWISPrTicker
    {
        private readonly HttpSession m_session;
        private TMobileWISPrAuth m_cTMobileAuth;
        private String m_tickerUrl;
        private WlanAliveTicker.TickerEvents m_events;
        private Timer m_timer;

        public TMobileWISPrTicker(HttpSession session, TMobileWISPrAuth auth)
        {
            m_session = session;
            m_cTMobileAuth = auth;
        }

        public void SetTMobileWISPrAuth(TMobileWISPrAuth auth)
        {
            m_cTMobileAuth = auth;
        }

        public void SetTickerURL(String url)
        {
            m_tickerUrl = url;
        }

        /// <param name="interval">milliseconds between two calls</param>
        public WLANERRES Start(WlanAliveTicker.TickerEvents events, Int64 interval)
        {
            Stop();
            m_events = events;
            m_timer = new Timer(OnTimer, null, interval, interval);
            return WLANERRES.NONE;
        }

        public WLANERRES Stop()
        {
            Timer timer = Interlocked.Exchange(ref m_timer, null);
            if (timer != null)
            {
                timer.Dispose();
            }
            return WLANERRES.NONE;
        }

        /// <summary>
        /// An answer below 400 is a result, a higher status a navigation error, no answer an
        /// internet error with its WebExceptionStatus.
        /// </summary>
        private void OnTimer(object state)
        {
            HttpFile http = m_session.Navigate(HttpRequest.HTTP_VERB.HTTP_VERB_GET, m_tickerUrl, false, 0, null);
            if (http.NavigateCode != WLANERRES.NONE)
            {
                m_events.OnTickerEvent(WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticker_InetError, http.NavigateCode, (Int64)http.WebStatus);
            }
            else if ((int)http.QueryInfoStatusCode() >= 400)
            {
                m_events.OnTickerEvent(WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticker_NavError, WLANERRES.NAVIGATE_NOTOK, (Int64)http.QueryInfoStatusCode());
            }
            else
            {
                m_events.OnTickerEvent(WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticker_OnTimerResult, WLANERRES.NONE, (Int64)http.QueryInfoStatusCode());
            }
        }
    }
}
