/*
 * Stand-in for Fendavel.MSystemHlp.Web (the maker's helper library): proxy settings as plain data,
 * and an HTTP session doing real requests through HttpWebRequest with one cookie container.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Fendavel.MSystemHlp.WLAN;

namespace Fendavel.MSystemHlp.Web
{
    public class InternetProxySettings
    {
        public String ProxyServer { get; set; }
        public String ProxyBypass { get; set; }
    }

    public class HttpRequest
    {
        public enum HTTP_VERB
        {
            HTTP_VERB_GET,
            HTTP_VERB_POST,
        }
    }

    public class HttpSession
    {
        private readonly CookieContainer m_cookies = new CookieContainer();

        /// <summary>
        /// Sends one request and never follows a redirect. keepAlive keeps the connection open for
        /// the next request; retries is how often a request that got no answer is sent again. A POST
        /// sends formData as its form body.
        /// </summary>
        public HttpFile Navigate(HttpRequest.HTTP_VERB verb, String url, Boolean keepAlive, Int32 retries, String formData)
        {
            HttpFile file = NavigateOnce(verb, url, keepAlive, formData);
            for (int i = 0; i < retries && file.NavigateCode != WLANERRES.NONE; i++)
            {
                file = NavigateOnce(verb, url, keepAlive, formData);
            }
            return file;
        }

        private HttpFile NavigateOnce(HttpRequest.HTTP_VERB verb, String url, Boolean keepAlive, String formData)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            request.KeepAlive = keepAlive;
            request.CookieContainer = m_cookies;
            // The hotspot gateway is reached directly, never through a proxy.
            request.Proxy = null;
            try
            {
                if (verb == HttpRequest.HTTP_VERB.HTTP_VERB_POST)
                {
                    byte[] body = Encoding.UTF8.GetBytes(formData ?? "");
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return new HttpFile(response);
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    return new HttpFile(ex.Status);
                }
                using (response)
                {
                    return new HttpFile(response);
                }
            }
        }
    }

    /// <summary>
    /// One HTTP answer, read completely, or the network error that kept it from coming.
    /// </summary>
    public class HttpFile
    {
        private readonly HttpStatusCode m_statusCode;
        private readonly String m_location;
        private readonly String m_refresh;
        private readonly String m_content;

        internal HttpFile(WebExceptionStatus status)
        {
            NavigateCode = WLANERRES.UNEXP_NET_ERR;
            WebStatus = status;
        }

        internal HttpFile(HttpWebResponse response)
        {
            NavigateCode = WLANERRES.NONE;
            WebStatus = WebExceptionStatus.Success;
            m_statusCode = response.StatusCode;
            m_refresh = response.Headers["Refresh"];
            String location = response.Headers[HttpResponseHeader.Location];
            if (location != null)
            {
                m_location = new Uri(response.ResponseUri, location).AbsoluteUri;
            }
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                m_content = reader.ReadToEnd();
            }
        }

        public WLANERRES NavigateCode { get; private set; }
        public WebExceptionStatus WebStatus { get; private set; }

        public HttpStatusCode QueryInfoStatusCode()
        {
            return m_statusCode;
        }

        public String GetNewLocationOnRedirect()
        {
            return m_location;
        }

        public String GetRefresh()
        {
            return m_refresh;
        }

        public String GetContent()
        {
            return m_content;
        }
    }
}
