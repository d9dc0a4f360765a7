/*
 * Stand-in for Fendavel.MSystemHlp and Fendavel.MSystemHlp.OS (the maker's helper library): debug
 * output, the Win32 error codes the library uses, and the routing and proxy look-ups of this host.
 */
using System;
using System.Net;

namespace Fendavel.MSystemHlp
{
    public static class OutputHelper
    {
        public static void WriteLine(String text)
        {
            System.Diagnostics.Debug.WriteLine(text);
        }
    }
}

namespace Fendavel.MSystemHlp.OS
{
    public enum SystemErrorCodes
    {
        ERROR_SUCCESS = 0,
        ERROR_INVALID_HANDLE = 6,
        ERROR_NOT_ENOUGH_MEMORY = 8,
        ERROR_NOT_SUPPORTED = 50,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INVALID_ADDRESS = 487,
        ERROR_CANNOT_FIND_PHONEBOOK_ENTRY = 623,
        ERROR_NO_CONNECTION = 668,
        ERROR_CAN_NOT_COMPLETE = 1003,
        ERROR_NOT_FOUND = 1168,
        ERROR_CANCELLED = 1223,
    }

    public static class IpRoutingHelper
    {
        /// <summary>
        /// The adapters of this host carry no GUIDs, so no interface can be named for a route.
        /// </summary>
        public static SystemErrorCodes GetBestRouteAndInterface(IPAddress destination, IPAddress source, ref Guid interfaceGuid, ref IPAddress gateway)
        {
            return SystemErrorCodes.ERROR_NOT_SUPPORTED;
        }

        /// <summary>
        /// This host's proxy setting is its http_proxy and no_proxy environment.
        /// </summary>
        public static SystemErrorCodes GetProxySettings(out Web.InternetProxySettings settings)
        {
            settings = new Web.InternetProxySettings();
            settings.ProxyServer = Environment.GetEnvironmentVariable("http_proxy");
            settings.ProxyBypass = Environment.GetEnvironmentVariable("no_proxy");
            return SystemErrorCodes.ERROR_SUCCESS;
        }
    }
}
