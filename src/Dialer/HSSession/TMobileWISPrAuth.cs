/*
 * The WISPr login over one HttpSession: GetLoginAction reads the gateway's Redirect message from the
 * start URL (a page without WISPr data means the login is complete already), Login posts the
 * credentials to its login URL and keeps where the login result is to be fetched. The parsed
 * messages and the last errors stay for the provider to read.
 */
using System;
using System.Net;
using Fendavel.MSystemHlp.Web;
using Fendavel.MSystemHlp.WLAN;

namespace MCommon.Dialer.HSSession
{
    class TMobileWISPrAuth : TMobileWISPrParser
    {
        private readonly HttpSession m_session;
        private Boolean m_isLoginCompleted;
        private String m_loginURL;
        private String m_loginResRedirect;
        private String m_user;
        private String m_password;
        private WLANERRES m_authenticateError = WLANERRES.NONE;
        private String m_authenticateErrorText;
        private WebExceptionStatus m_errorFromInternet = WebExceptionStatus.Success;

        public TMobileWISPrAuth(HttpSession session)
        {
            m_session = session;
        }

        public WLANERRES GetLoginAction(String startUrl)
        {
            HttpFile http = Navigate(HttpRequest.HTTP_VERB.HTTP_VERB_GET, startUrl, null);
            if (http == null)
            {
                return WLANERRES.UNEXP_NET_ERR;
            }
            m_isLoginCompleted = !ParseXMLContent(http.GetContent());
            if (m_isLoginCompleted)
            {
                // Already online: the start page itself stands for the login result.
                m_loginResRedirect = startUrl;
                return WLANERRES.NONE;
            }
            if (GetMessageType() != EMESSAGETYPE.REDIRECT)
            {
                return WLANERRES.NAVIGATE_NOTOK;
            }
            m_loginURL = GetLoginURL();
            return WLANERRES.NONE;
        }

        public Boolean IsLoginCompleted()
        {
            return m_isLoginCompleted;
        }

        public void SetCredentials(String user, String password)
        {
            m_user = user;
            m_password = password;
        }

        /// <summary>
        /// A redirect answers a good login; an authentication notification gives the login result
        /// URL, or the refusal with the gateway's reply message.
        /// </summary>
        public WLANERRES Login()
        {
            String form = "UserName=" + WebUtility.UrlEncode(m_user) + "&Password=" + WebUtility.UrlEncode(m_password);
            HttpFile http = Navigate(HttpRequest.HTTP_VERB.HTTP_VERB_POST, m_loginURL, form);
            if (http == null)
            {
                return WLANERRES.UNEXP_NET_ERR;
            }
            if (http.GetNewLocationOnRedirect() != null)
            {
                m_loginResRedirect = http.GetNewLocationOnRedirect();
                return WLANERRES.NONE;
            }
            if (!ParseXMLContent(http.GetContent()) || GetMessageType() != EMESSAGETYPE.AUTHENTICATION_NOTIFICATION)
            {
                return WLANERRES.NAVIGATE_NOTOK;
            }
            if (GetResponseCode() == ERESPONSECODE.LOGINSUCCESS)
            {
                m_loginResRedirect = GetLoginResultsURL();
                return WLANERRES.NONE;
            }
            m_authenticateError = WLANERRES.TMOBILE_WRONGCREDENTIALS;
            m_authenticateErrorText = GetReplyMessage();
            return m_authenticateError;
        }

        public String GetLoginResRedirect()
        {
            return m_loginResRedirect;
        }

        public WLANERRES GetAuthenticateError(out String strErr)
        {
            strErr = m_authenticateErrorText;
            return m_authenticateError;
        }

        public WebExceptionStatus GetErrorFromInternet()
        {
            return m_errorFromInternet;
        }

        /// <summary>
        /// Forgets the credentials once the login is through; every answer is read whole and
        /// closed by the session, so no connection stays open.
        /// </summary>
        public void CloseConnection()
        {
            m_user = null;
            m_password = null;
        }

        /// <summary>
        /// Null when no answer came; the network error is kept for GetErrorFromInternet.
        /// </summary>
        private HttpFile Navigate(HttpRequest.HTTP_VERB verb, String url, String form)
        {
            HttpFile http = m_session.Navigate(verb, url, false, 0, form);
            m_errorFromInternet = http.WebStatus;
            return http.NavigateCode == WLANERRES.NONE ? http : null;
        }
    }
}
