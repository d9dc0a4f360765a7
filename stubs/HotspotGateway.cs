/*
 * Stand-in for a hotspot's web gateway (a server that cannot be had here). It knows one user name
 * and password and speaks WISPr 1.0 over an HttpListener at the prefix its host gives: the start
 * page sends a Redirect message while no one is logged in, the login redirects to a login-result
 * URL (or answers a failed authentication notification), the login result redirects to the status
 * URL whose POST answers the success notification with the logoff URL (or, while the account's
 * access is not granted, a failed one that ends the login), and the logoff ends the login. The login-result URL answers while the login lasts, for the keep-alive ticker.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace Fendavel.MSystemHlp.WLAN
{
    public sealed class HotspotGatewayStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly String _prefix;
        private readonly String _user;
        private readonly String _password;
        private String _loggedInToken;
        private int _lastToken;

        /// <param name="prefix">e.g. http://127.0.0.1:8732/wispr/</param>
        public HotspotGatewayStandIn(String prefix, String user, String password)
        {
            _prefix = prefix;
            _user = user;
            _password = password;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Thread worker = new Thread(Serve);
            worker.IsBackground = true;
            worker.Start();
        }

        public String StartUrl { get { return _prefix + "start"; } }
        public String LogoffUrl { get { return _prefix + "logoff"; } }
        public Boolean IsLoggedIn { get { return _loggedInToken != null; } }

        /// <summary>
        /// False for an account whose credentials are right but that may not go online.
        /// </summary>
        public Boolean AccessGranted { get; set; } = true;

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                lock (_listener)
                    Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            NameValueCollection form = request.QueryString;
            if (request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(request.InputStream))
                    form = ParseForm(reader.ReadToEnd());
            }
            String token = form["token"];
            Boolean isCurrent = token != null && token == _loggedInToken;
            switch (request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.LastIndexOf('/') + 1))
            {
                case "start":
                    if (_loggedInToken != null)
                        Reply(context, 200, null, "<html><body>online</body></html>");
                    else
                        Reply(context, 200, null, Wispr("Redirect", 100, 0, "<AccessProcedure>1.0</AccessProcedure>"
                            + Element("AccessLocation", "Stand-in gateway") + Element("LocationName", "Loopback")
                            + Element("LoginURL", _prefix + "login")));
                    break;
                case "login":
                    if (form["UserName"] == _user && form["Password"] == _password)
                    {
                        _loggedInToken = (++_lastToken).ToString();
                        Reply(context, 302, _prefix + "loginresult?token=" + _loggedInToken, "");
                    }
                    else
                        Reply(context, 200, null, Wispr("AuthenticationReply", 120, 100, Element("ReplyMessage", "Invalid user name or password")));
                    break;
                case "loginresult":
                    if (isCurrent)
                        Reply(context, 302, _prefix + "status?token=" + token, "");
                    else
                        Reply(context, 403, null, "");
                    break;
                case "status":
                    if (isCurrent && AccessGranted)
                        Reply(context, 200, null, Wispr("AuthenticationReply", 120, 50, Element("ReplyMessage", "Login succeeded")
                            + Element("LoginResultsURL", _prefix + "loginresult?token=" + token)
                            + Element("LogoffURL", _prefix + "logoff?token=" + token)));
                    else
                    {
                        if (isCurrent)
                            _loggedInToken = null;
                        Reply(context, 200, null, Wispr("AuthenticationReply", 120, 100, Element("ReplyMessage", "Access not granted")));
                    }
                    break;
                case "logoff":
                    if (isCurrent)
                        _loggedInToken = null;
                    Reply(context, 200, null, Wispr("LogoffReply", 130, isCurrent ? 150 : 255, ""));
                    break;
                default:
                    Reply(context, 404, null, "");
                    break;
            }
        }

        private static NameValueCollection ParseForm(String body)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (String pair in body.Split('&'))
            {
                int split = pair.IndexOf('=');
                if (split > 0)
                    form[WebUtility.UrlDecode(pair.Substring(0, split))] = WebUtility.UrlDecode(pair.Substring(split + 1));
            }
            return form;
        }

        private static String Element(String name, String value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
        }

        /// <summary>
        /// A WISPr message as hotspots send it: inside an HTML comment of the page.
        /// </summary>
        private static String Wispr(String message, int messageType, int responseCode, String fields)
        {
            return "<html><body><!--<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<WISPAccessGatewayParam><" + message + ">"
                + Element("MessageType", messageType.ToString()) + Element("ResponseCode", responseCode.ToString())
                + fields + "</" + message + "></WISPAccessGatewayParam>--></body></html>";
        }

        private static void Reply(HttpListenerContext context, int status, String location, String content)
        {
            byte[] body = Encoding.UTF8.GetBytes(content);
            context.Response.StatusCode = status;
            if (location != null)
                context.Response.RedirectLocation = location;
            context.Response.ContentType = "text/html";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
