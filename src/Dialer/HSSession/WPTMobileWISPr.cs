/*
 * Drives a hotspot login over one HttpSession. Go2Authenticate records the start URL and creates
 * the m_cTMobileAuth object that parses the hotspot's XML replies. DoAuthenticate runs the login,
 * and ProcessAuthenticateOK follows the login result redirect and checks the notification it
 * returns. StartSessionManagement and ProcessSessManagOK then give the result URL to
 * TMobileWISPrTicker and start it; the ticker shares the same HttpSession and its events are
 * turned into provider signals by OnTickerEvent. Logout stops the ticker before calling the logoff
 * URL and reading the logoff notification. Every method after the constructor reads
 * m_cTMobileAuth, so Go2Authenticate must run first.
 */
using System;
using System.Diagnostics;

using Fendavel.MSystemHlp;
using Fendavel.MSystemHlp.Web;
using Fendavel.MSystemHlp.WLAN;

namespace MCommon.Dialer.HSSession
{
	class WPTMobileWISPr : WLanProvider
	{
		#region Private data
		/// <summary>
		/// True when the hotspot already reported the login as complete during DoAuthenticate;
		/// ProcessAuthenticateOK then accepts a non-redirect answer without parsing it.
		/// </summary>
		private Boolean _isPrematurelyAuthenticated = false;
		private TMobileWISPrTicker m_cWlanAliveTicker;
		private String m_strStartUrl;
		/// <summary>
		/// Set by the constructor, then replaced by the logoff URL from an authentication
		/// notification; Logout navigates to whatever it holds at that time.
		/// </summary>
		private String m_strLogoutUrl;
		/// <summary>
		/// Given to the ticker's Start as its proof-of-live timeout; the constructor widens the int
		/// argument into this field.
		/// </summary>
		private Int64 m_dwProofOfLiveTimeout;
		/// <summary>
		/// Created by Go2Authenticate, not by the constructor; it holds the login state (result
		/// redirect, logoff URL, last parsed message) that the later steps read.
		/// </summary>
		protected TMobileWISPrAuth m_cTMobileAuth;
		#endregion

        #region WlanAliveTicker.TickerEvents
        override public WLANERRES StopAliveTicker()
        {
            return m_cWlanAliveTicker.Stop();
        }

        /// <summary>
        /// Internet-level errors are reported as NAVIGATE_NOTOK with the ticker's code passed as
        /// the second argument, navigation errors pass wParam itself with 0, and timer results go
        /// to SignalProviderSessManagResult; in every branch the value returned is wParam.
        /// </summary>
        override public WLANERRES OnTickerEvent(WlanAliveTicker.TickerEvents.ETICKEVENTS eEvent, WLANERRES wParam, Int64 lParam)
        {
            switch (eEvent)
            {
                case WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticker_NavError:
                    SignalProviderTimerEvent(wParam, 0);
                    break;
                case WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticker_InetError:
                    SignalProviderTimerEvent(WLANERRES.NAVIGATE_NOTOK, (int)wParam);
                    break;
                case WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticket2Gateway_InetError:
                    SignalProviderTimerEvent(WLANERRES.NAVIGATE_NOTOK, (int)wParam);
                    break;
                case WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticket2Gateway_NavError:
                    SignalProviderTimerEvent(wParam, 0);
                    break;
                case WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticker_OnTimerResult:
                    SignalProviderSessManagResult(wParam, lParam);
                    break;
                case WlanAliveTicker.TickerEvents.ETICKEVENTS.Ticket2Gateway_OnTimerResult:
                    return SignalTicketSentFromTicker(wParam, lParam);
                default:
                    break;
            }
            return wParam;
        }

        /// <summary>
        /// Forwards the gateway ticket result as a session-management result and returns the same
        /// error code unchanged.
        /// </summary>
        private WLANERRES SignalTicketSentFromTicker(WLANERRES lError, Int64 lWinInetError)
        {
            SignalProviderSessManagResult(lError, lWinInetError);
            return lError;
        }
        #endregion WlanAliveTicker.TickerEvents

        #region WLanProvider

        public override Boolean WithAuthentication()
        {
            return true;
        }

        //
        // ctor	
        public WPTMobileWISPr(WLanProvider.IProviderEvents providerEvents, WlanHotspotAuthentication hotspotAuth,
            string strStartUrl, string strLogoutUrl, int dwProofOfLiveTimeout)
            : base(providerEvents, hotspotAuth)
        {
            m_strStartUrl = strStartUrl;
            m_strLogoutUrl = strLogoutUrl;
            m_dwProofOfLiveTimeout = dwProofOfLiveTimeout;

            // The session is created here so the ticker and, later, m_cTMobileAuth use the same
            // HttpSession; the ticker gets its auth object afterwards through SetTMobileWISPrAuth
            // in Go2Authenticate.
            m_session = new HttpSession();
            m_cWlanAliveTicker = new TMobileWISPrTicker(m_session, m_cTMobileAuth);

            _isPrematurelyAuthenticated = false;
        }

        //
        public override WLANERRES Go2Authenticate()
        {
            WLANERRES result = WLANERRES.NONE;

            // The start URL becomes the redirect URL that DoAuthenticate reads back with
            // GetRedirectURL2DoAuthenticate.
            SetRedirectURL2DoAuthenticate(m_strStartUrl);
            m_cTMobileAuth = new TMobileWISPrAuth(m_session);
            // A new auth object is made on each call, and the ticker is pointed at it so both read
            // the same login state.
            m_cWlanAliveTicker.SetTMobileWISPrAuth(m_cTMobileAuth);

            result = WLANERRES.NONE;
            return result;
        }
        //
        public override WLANERRES DoAuthenticate(String psecstrUser, String psecstrPwd, String psecstrWebUser, String psecstrWebPassword)
        {
            WLANERRES result = WLANERRES.NONE;

            // Only a NONE result from GetLoginAction leads to a login attempt; any other result is
            // returned as is, after the internet error has been stored.
            result = m_cTMobileAuth.GetLoginAction(GetRedirectURL2DoAuthenticate());
            if (result == WLANERRES.NONE)
            {
                // When the hotspot reports the session as already logged in, no credentials are
                // sent, and the flag set here lets ProcessAuthenticateOK skip parsing.
                if (m_cTMobileAuth.IsLoginCompleted())
                {
                    result = WLANERRES.NONE;
                    _isPrematurelyAuthenticated = true;
                }
                else
                {
                    _isPrematurelyAuthenticated = false;
                    string text = string.Format("auf <{0}> in <{1}>", m_cTMobileAuth.GetAccessLocation(), m_cTMobileAuth.GetLocationName());
                    SignalProviderProgressText(text);
                    // Of the four credential arguments, only the web user and web password are
                    // handed to the auth object.
                    m_cTMobileAuth.SetCredentials(psecstrWebUser, psecstrWebPassword);
                    result = m_cTMobileAuth.Login();
                }
                // Both paths report the result and the flag before the auth object's connection is
                // closed.
                SignalLoginFinished(result, _isPrematurelyAuthenticated);
                m_cTMobileAuth.CloseConnection();
            }
            else
            {
                m_dwErrorFromInternet = m_cTMobileAuth.GetErrorFromInternet();
            }
            return result;
        }
        //
        public override WLANERRES ProcessAuthenticateOK()
        {
            WLANERRES result = WLANERRES.NONE;

            HttpFile http = null;
            // Follows the login result redirect held by m_cTMobileAuth; on a navigation failure
            // SecureChannelFailure maps to PROVIDERHTTPSCERTEXPINVAL and anything else to
            // UNEXP_NET_ERR.
            http = m_session.Navigate(HttpRequest.HTTP_VERB.HTTP_VERB_GET, m_cTMobileAuth.GetLoginResRedirect(), false, 0, null);
            if (http.NavigateCode != WLANERRES.NONE)
            {
                m_dwErrorFromInternet = http.WebStatus;

                result = WLANERRES.UNEXP_NET_ERR;
                if (System.Net.WebExceptionStatus.SecureChannelFailure == m_dwErrorFromInternet)
                {
                    result = WLANERRES.PROVIDERHTTPSCERTEXPINVAL;
                }

                return result;
            }

            System.Net.HttpStatusCode statusCode = http.QueryInfoStatusCode();
            // Only 301, 302 and 303 are followed, and only for one hop.
            if (statusCode == System.Net.HttpStatusCode.MovedPermanently || statusCode == System.Net.HttpStatusCode.Found || statusCode == System.Net.HttpStatusCode.SeeOther)
            {
                String location = http.GetNewLocationOnRedirect();
                SignalHTTPRedirection(location);

                String query = null;
                // The location is split at its first question mark: for "x/p?a=1&b=2" the POST
                // goes to "x/p" and "a=1&b=2" is passed as the last Navigate argument; without a
                // question mark the whole location is used and that argument stays null.
                int queryStart = location.IndexOf("?", 0);
                if (queryStart != -1)
                {
                    query = location.Substring(queryStart + 1);
                    location = location.Substring(0, queryStart);
                }
                http = m_session.Navigate(HttpRequest.HTTP_VERB.HTTP_VERB_POST, location, false, 1, query);
                if (http.NavigateCode != WLANERRES.NONE)
                {
                    m_dwErrorFromInternet = http.WebStatus;

                    result = WLANERRES.UNEXP_NET_ERR;
                    if (System.Net.WebExceptionStatus.SecureChannelFailure == m_dwErrorFromInternet)
                    {
                        result = WLANERRES.PROVIDERHTTPSCERTEXPINVAL;
                    }

                    return result;
                }

                statusCode = http.QueryInfoStatusCode();
                // The return value of GetRefresh is not used; the content read below comes from
                // this POST response.
                http.GetRefresh();
            }
            else
            {
                // A non-redirect answer counts as success straight away when the login was already
                // complete.
                if (_isPrematurelyAuthenticated)
                {
                    result = WLANERRES.NONE;
                    return result;
                }
            }

            string content = http.GetContent();
            // Reached with either the POST response from the redirect or, when not already
            // authenticated, the first GET response.
            if (m_cTMobileAuth.ParseXMLContent(content))
            {
                if (m_cTMobileAuth.GetMessageType() == TMobileWISPrParser.EMESSAGETYPE.AUTHENTICATION_NOTIFICATION)
                {
                    // The logoff URL from the notification replaces the constructor's value,
                    // whatever the response code turns out to be.
                    m_strLogoutUrl = m_cTMobileAuth.GetLogoffURL();

                    if (m_cTMobileAuth.GetResponseCode() == TMobileWISPrParser.ERESPONSECODE.LOGINSUCCESS)
                    {
                        result = WLANERRES.NONE;
                    }
                    else if (TMobileWISPrParser.ERESPONSECODE.LOGINFAILED == m_cTMobileAuth.GetResponseCode())
                    {
                        result = WLANERRES.TMOBILE_ACCESSNOTGRANTED;
                    }
                    else
                    {
                        result = WLANERRES.NAVIGATE_NOTOK;
                    }
                }
                else
                {
                    result = WLANERRES.NAVIGATE_NOTOK;
                }
            }
            else
            {
                result = WLANERRES.NAVIGATE_NOTOK;
            }

            return result;
        }
        //
        public override WLANERRES Logout()
        {
            WLANERRES result = WLANERRES.NONE;

            // The ticker is stopped before the logoff request is sent over the shared session.
            StopAliveTicker();
            String str = m_strLogoutUrl;
            HttpFile http = m_session.Navigate(HttpRequest.HTTP_VERB.HTTP_VERB_GET, str, false, 0, null);

            if (http.NavigateCode != WLANERRES.NONE)
            {
                m_dwErrorFromInternet = http.WebStatus;

                result = WLANERRES.UNEXP_NET_ERR;
                if (System.Net.WebExceptionStatus.SecureChannelFailure == m_dwErrorFromInternet)
                {
                    result = WLANERRES.PROVIDERHTTPSCERTEXPINVAL;
                }

                return result;
            }

            System.Net.HttpStatusCode statusCode = http.QueryInfoStatusCode();
            String content = http.GetContent();
            // 200 and the three redirect codes are all accepted, but the body must still parse as
            // a logoff notification.
            if (statusCode != System.Net.HttpStatusCode.MovedPermanently && statusCode != System.Net.HttpStatusCode.Found && statusCode != System.Net.HttpStatusCode.SeeOther && statusCode != System.Net.HttpStatusCode.OK)
            {
                result = WLANERRES.NAVIGATE_NOTOK;
            }
            else
            {
                if (!m_cTMobileAuth.ParseXMLContent(content))
                {
                    result = WLANERRES.NAVIGATE_NOTOK;
                }
                else if (m_cTMobileAuth.GetMessageType() == TMobileWISPrParser.EMESSAGETYPE.LOGOFF_NOTIFICATION)
                {
                    if (m_cTMobileAuth.GetResponseCode() == TMobileWISPrParser.ERESPONSECODE.LOGOFF_SUCCESS)
                    {
                        result = WLANERRES.NONE;
                    }
                    else
                    {
                        // A logoff notification without LOGOFF_SUCCESS means the hotspot still
                        // holds the session.
                        result = WLANERRES.STILLCONNECTED;
                    }
                }
                else
                {
                    result = WLANERRES.NAVIGATE_NOTOK;
                }
            }

            return result;
        }
        //
        public override WLANERRES GetAuthenticateError(out String strErr)
        {
            return m_cTMobileAuth.GetAuthenticateError(out strErr);
        }
        //
        public override WLANERRES StartSessionManagement()
        {
            WLANERRES iRes = WLANERRES.NONE;

            // The ticker is pointed at the login result redirect URL, and success is signalled at
            // once with no internet error.
            m_cWlanAliveTicker.SetTickerURL(m_cTMobileAuth.GetLoginResRedirect());

            SignalProviderSessManagResult(iRes, 0);

            return iRes;
        }
        //
        public override WLANERRES ProcessSessManagOK()
        {
            WLANERRES result;

            // Passes this provider and the proof-of-live timeout to the ticker; its result is
            // returned as is.
            result = m_cWlanAliveTicker.Start(this, m_dwProofOfLiveTimeout);

            return result;
        }

        #endregion WLanProvider

		/// <summary>
		/// Calls to Trace are omitted unless the TRACE_ON symbol is defined, and the body is empty
		/// either way.
		/// </summary>
		[Conditional("TRACE_ON")]
		void Trace(string str)
		{
		}
	}
}
