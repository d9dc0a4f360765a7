/*
 * Base of the dial engines: it keeps the engine type, the callback master and the dialer ID, and
 * forwards progress text, dial states, progress messages and dial errors to the master, tagged
 * with that type. It also holds the adapter and server IP addresses and the DialResult, which
 * decides when those addresses can be read.
 */
using System;
using System.Net;
using Fendavel.MSystemHlp;
using Fendavel.MSystemHlp.OS;
using Fendavel.MInfraIS2.Info;
using MCommon.MInfraIS2;

namespace MCommon.Dialer
{
    internal partial class BaseDialEngine
    {
        protected IPAddress _adapterIPAddress;
        protected IPAddress _serverIPAddress;
        protected readonly DialerEngineType _type;
        protected readonly IEngineCallback _master;
        protected readonly String _DialerID;
        /// <summary>
        /// Created in the constructor for the same engine type; GetIPaddresses checks its
        /// IsDialFinished.
        /// </summary>
        protected DialResult _Res;

        internal BaseDialEngine(DialerEngineType type, IEngineCallback master, String DialerID)
        {
            _type = type;
            _master = master;
            _DialerID = DialerID;
            _Res = new DialResult(_type);
        }

        protected void cdialer_SignalProgressText(String pszProgressMsg)
        {
            _master.SendProgressText(_type, pszProgressMsg);
            Debugout("<<SignalProgressText: " + pszProgressMsg);
        }
        protected void cdialer_SignalProgressText(String IDS_Progress_Token, String str1, String str2, String str3)
        {
            _master.SignalProgressText(_type, IDS_Progress_Token, str1, str2, str3);

            Debugout("<<SignalProgressText: " + IDS_Progress_Token + " : " + str1 + " : " + str2 + " : " + str3);
        }

        protected void cdialer_SignalDialStateChanged(DialState eDialState)
        {
            _master.SignalDialStateChanged(_type, eDialState);
        }

        protected void cdialer_SendProgressMsg(DialState eState)
        {
            _master.SendProgressMsg(_type, eState);
            Debugout("<<SendProgressMsg: " + eState.ToString());
        }

        protected void cdialer_ResetDialCOMError()
        {
            _master.ResetDialCOMError(_type);
            Debugout("<<ResetDialCOMError: ");
        }
        protected void cdialer_SetDialCOMError(DialError DialError)
        {
            _master.SetDialCOMError(_type, DialError);
            Debugout("<<SetDialCOMError: " + DialError.ToString());
        }

        protected void cdialer_SignalProgressDialNumbernName(String pcConnectionNumber, String psDeviceName)
        {
            _master.SignalProgressDialNumbernName(_type, pcConnectionNumber, psDeviceName);
        }

        #region IPaddress Access
        /// <summary>
        /// Both out values are always filled from the current fields. The result is ERROR_SUCCESS
        /// only once _Res reports the dial as finished and ERROR_INVALID_ADDRESS before that, so
        /// callers check it before using the addresses.
        /// </summary>
        public SystemErrorCodes GetIPaddresses(out IPAddress adapter, out IPAddress server)
        {
            SystemErrorCodes result = SystemErrorCodes.ERROR_INVALID_ADDRESS;
            adapter = _adapterIPAddress;
            server = _serverIPAddress;

            if (_Res.IsDialFinished)
            {
                adapter = _adapterIPAddress;
                server = _serverIPAddress;
                result = SystemErrorCodes.ERROR_SUCCESS;
            }
            return result;
        }
        #endregion IPaddress Access
}
}
