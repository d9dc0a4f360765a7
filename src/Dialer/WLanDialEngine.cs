/*
 * Dial engine of a WLAN connection: it connects a profile on the adapter named by the dial
 * parameter's WLanGuid and turns the adapter's state notifications into signals to the master
 * through priv_CheckDialEvent. TMobileHSDialEngine uses it as its first stage and hands it the
 * hotspot session's states, so the same mapping serves both.
 */
using System;
using System.Net;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.WLAN;

namespace MCommon.Dialer
{
    internal class WLanDialEngine : BaseDialEngine, IDialerEngine
    {
        internal enum WLanEvent
        {
            UNDEF,
            DISCONN,
            CONNECTING,
            CONN,
            DISCONNECTING,
        }

        private Guid _guid;

        public WLanDialEngine(IEngineCallback master, String DialerID)
            : base(DialerEngineType.WLanHS, master, DialerID)
        {
        }

        DialerEngineType IDialerEngine.DialerEngineType => _type;

        DialResult IDialerEngine.Start()
        {
            _Res = new DialResult(_type);
            return _Res;
        }

        DialResult IDialerEngine.Stop()
        {
            return _Res;
        }

        /// <summary>
        /// A dial that has not finished is disconnected and reported as ERROR_CANCELLED.
        /// </summary>
        DialResult IDialerEngine.Break()
        {
            if (!_Res.IsDialFinished)
            {
                WlanDevice.Disconnect(_guid, OnNotification);
                _Res.IsDialFinished = true;
                _Res.WLanResult = SystemErrorCodes.ERROR_CANCELLED;
            }
            return _Res;
        }

        DialResult IDialerEngine.PreCheckDialParam(DialParameter dialParameter, IntPtr Owner)
        {
            _Res.HasDialError = dialParameter == null || String.IsNullOrEmpty(dialParameter.ProfileName) || !dialParameter.WLanGuid.HasValue;
            if (_Res.HasDialError)
            {
                _Res.DialError = DialError.IFT_E_PARAMERROR;
                _Res.error = SystemErrorCodes.ERROR_INVALID_PARAMETER;
            }
            return _Res;
        }

        /// <summary>
        /// Starts the connection; ONLINE follows from the adapter's CONNECTED notification.
        /// </summary>
        DialResult IDialerEngine.Dial(DialParameter dialParameter)
        {
            _ProfileName = dialParameter.ProfileName;
            _guid = dialParameter.WLanGuid.Value;
            _Res.IsDialFinished = false;
            SignalAppendProtokoll("Dial", _ProfileName + " : " + _guid);
            _Res.WLanResult = WlanDevice.Connect(_guid, _ProfileName, OnNotification);
            if (_Res.WLanResult != SystemErrorCodes.ERROR_SUCCESS)
            {
                _Res.IsDialFinished = true;
                _Res.HasDialError = true;
                _Res.DialError = DialError.IFT_E_DIAL_WLANAPIERROR;
                _master.SetError(_type, _Res.WLanResult);
            }
            return _Res;
        }

        DialResult IDialerEngine.Hangup()
        {
            return (this as IDialerEngine).Hangup(true);
        }

        /// <summary>
        /// Disconnects the adapter; OFFLINE follows from its DISCONNECTED notification.
        /// </summary>
        DialResult IDialerEngine.Hangup(bool withSignal)
        {
            if (withSignal)
            {
                _master.SignalOnlineStateChanged(_type, OnlineState.DISCONNECTING, DialError.S_OK, _Res);
            }
            _Res.WLanResult = WlanDevice.Disconnect(_guid, OnNotification);
            return _Res;
        }

        DialResult IDialerEngine.Hangup(DialParameter dialParameter)
        {
            if (dialParameter == null || !dialParameter.WLanGuid.HasValue)
            {
                _Res.error = SystemErrorCodes.ERROR_INVALID_PARAMETER;
                _master.SetError(_type, _Res.error);
                return _Res;
            }
            _guid = dialParameter.WLanGuid.Value;
            return (this as IDialerEngine).Hangup();
        }

        Int64 IDialerEngine.GetLastErrorExtInfo(out WebExceptionStatus plExtError, out String pszBuffer)
        {
            plExtError = WebExceptionStatus.Success;
            pszBuffer = _Res.WLanResult.ToString();
            return (Int64)_Res.WLanResult;
        }

        /// <summary>
        /// The adapter's notifications come on its own thread; what the master throws there is
        /// traced instead of ending the process.
        /// </summary>
        private void OnNotification(WLANCONNSTATE eState, WLANERRES lError)
        {
            try
            {
                priv_CheckDialEvent(eState, lError);
            }
            catch (Exception ex)
            {
                TraceUnexpectedException(ex, "WLAN notification " + eState);
            }
        }

        /// <summary>
        /// Maps a connection state to its event and signals the master: CONNECTED stores the
        /// adapter and gateway addresses, finishes the dial and signals ONLINE; DISCONNECTED
        /// signals OFFLINE with the DialError of lError.
        /// </summary>
        internal WLanEvent priv_CheckDialEvent(WLANCONNSTATE eState, WLANERRES lError)
        {
            SignalAppendProtokoll("WLAN", eState + " : " + lError);
            switch (eState)
            {
                case WLANCONNSTATE.CONNECTING:
                    cdialer_SendProgressMsg(DialState.Connecting);
                    return WLanEvent.CONNECTING;

                case WLANCONNSTATE.CONNECTED:
                    WlanDevice.GetAddresses(_guid, out _adapterIPAddress, out _serverIPAddress);
                    _Res.IsDialFinished = true;
                    cdialer_SendProgressMsg(DialState.Connected);
                    _master.SignalOnlineStateChanged(_type, OnlineState.ONLINE, DialError.S_OK, _Res);
                    return WLanEvent.CONN;

                case WLANCONNSTATE.DISCONNECTING:
                    cdialer_SendProgressMsg(DialState.Disconnecting);
                    return WLanEvent.DISCONNECTING;

                case WLANCONNSTATE.DISCONNECTED:
                    _master.SignalOnlineStateChanged(_type, OnlineState.OFFLINE, priv_Event2GetIFTError(WLanEvent.DISCONN, lError), _Res);
                    return WLanEvent.DISCONN;

                default:
                    return WLanEvent.UNDEF;
            }
        }

        internal DialError priv_Event2GetIFTError(WLanEvent lWLanEvent, WLANERRES lWLanError)
        {
            switch (lWLanError)
            {
                case WLANERRES.NONE:
                    return DialError.S_OK;
                case WLANERRES.TMOBILE_WRONGCREDENTIALS:
                    return DialError.IFT_E_DIAL_TMOBILE_WRONGCREDENTIALS;
                case WLANERRES.TMOBILE_ACCESSNOTGRANTED:
                    return DialError.IFT_E_DIAL_TMOBILE_ACCESSNOTGRANTED;
                case WLANERRES.NAVIGATE_NOTOK:
                    return DialError.IFT_E_DIAL_NAVIGATE_NOTOK;
                case WLANERRES.PROVIDERHTTPSCERTEXPINVAL:
                    return DialError.IFT_E_DIAL_PROVIDERHTTPSCERTEXPINVAL;
                case WLANERRES.UNEXP_NET_ERR:
                    return DialError.IFT_E_DIAL_TMOBILE_OTHER;
                default:
                    return DialError.IFT_E_DIAL_WLANAPIERROR;
            }
        }
    }
}
