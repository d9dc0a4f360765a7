/*
 * Dial engine of a RAS connection: it dials a phonebook entry by name and hangs it up, signalling
 * the master ONLINE with the client and server addresses, or the RAS error.
 */
using System;
using System.Net;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.Ras;

namespace MCommon.Dialer
{
    /// <summary>
    /// _Res is the one DialResult that every entry point updates and returns, and only Start
    /// replaces it.
    /// </summary>
    internal class RasDialEngine : BaseDialEngine, IDialerEngine
    {
        public RasDialEngine(IEngineCallback master, String DialerID)
            : base(DialerEngineType.Ras, master, DialerID)
        {
        }

        DialerEngineType IDialerEngine.DialerEngineType => _type;

        DialResult IDialerEngine.Start()
        {
            // A new DialResult per Start keeps HasDialError, IsDialFinished and the error of an
            // earlier dial from carrying over.
            _Res = new DialResult(_type);
            return _Res;
        }

        DialResult IDialerEngine.Stop()
        {
            return _Res;
        }

        /// <summary>
        /// The RAS dial returns only once it is finished, so a cancel hangs up what it dialled.
        /// </summary>
        DialResult IDialerEngine.Break()
        {
            (this as IDialerEngine).Hangup(false);
            // Hangup(false) stores the hangup's own error, and this line then overwrites it with
            // ERROR_CANCELLED. No online-state change is signalled for the cancel.
            _Res.error = SystemErrorCodes.ERROR_CANCELLED;
            return _Res;
        }

        DialResult IDialerEngine.PreCheckDialParam(DialParameter dialParameter, IntPtr Owner)
        {
            // HasDialError is assigned on both outcomes, so a passing check resets it to false.
            // The check fails on a null parameter or an empty profile name.
            _Res.HasDialError = dialParameter == null || String.IsNullOrEmpty(dialParameter.ProfileName);
            if (_Res.HasDialError)
            {
                _Res.DialError = DialError.IFT_E_PARAMERROR;
                _Res.error = SystemErrorCodes.ERROR_INVALID_PARAMETER;
            }
            return _Res;
        }

        DialResult IDialerEngine.Dial(DialParameter dialParameter)
        {
            // The profile name is kept so that a later Hangup or Break hangs up the same entry.
            _ProfileName = dialParameter.ProfileName;
            cdialer_SignalProgressDialNumbernName(_ProfileName, "RAS");
            cdialer_SendProgressMsg(DialState.Connecting);
            IntPtr handle;
            // The dial fills the adapter and server address fields that GetIPaddresses hands out
            // later.
            _Res.error = RasDevice.Dial(_ProfileName, out handle, out _adapterIPAddress, out _serverIPAddress);
            SignalAppendProtokoll("Dial", _ProfileName + " : " + _Res.error);
            // IsDialFinished is set after both success and failure, since the dial has returned
            // either way.
            _Res.IsDialFinished = true;
            _Res.DialingHandle = handle;
            // On failure the master gets SetError first and then OFFLINE with IFT_E_DIAL_RASERROR.
            if (_Res.error != SystemErrorCodes.ERROR_SUCCESS)
            {
                _Res.HasDialError = true;
                _Res.DialError = DialError.IFT_E_DIAL_RASERROR;
                _master.SetError(_type, _Res.error);
                _master.SignalOnlineStateChanged(_type, OnlineState.OFFLINE, _Res.DialError, _Res);
            }
            else
            {
                // On success the Connected progress message comes before the ONLINE signal with
                // S_OK.
                cdialer_SendProgressMsg(DialState.Connected);
                _master.SignalOnlineStateChanged(_type, OnlineState.ONLINE, DialError.S_OK, _Res);
            }
            return _Res;
        }

        DialResult IDialerEngine.Hangup()
        {
            // The parameterless Hangup always signals the state change.
            return (this as IDialerEngine).Hangup(true);
        }

        /// <summary>
        /// Hangs up the entry; an entry that is not connected gives ERROR_NO_CONNECTION.
        /// </summary>
        DialResult IDialerEngine.Hangup(bool withSignal)
        {
            // DISCONNECTING is sent before the hangup only when withSignal is true.
            if (withSignal)
            {
                _master.SignalOnlineStateChanged(_type, OnlineState.DISCONNECTING, DialError.S_OK, _Res);
            }
            _Res.error = RasDevice.Hangup(_ProfileName);
            SignalAppendProtokoll("Hangup", _ProfileName + " : " + _Res.error);
            if (withSignal)
            {
                // A failed hangup reports only SetError and no OFFLINE. For example, an entry that
                // is not connected gives ERROR_NO_CONNECTION through SetError.
                if (_Res.error != SystemErrorCodes.ERROR_SUCCESS)
                    _master.SetError(_type, _Res.error);
                else
                    _master.SignalOnlineStateChanged(_type, OnlineState.OFFLINE, DialError.S_OK, _Res);
            }
            return _Res;
        }

        DialResult IDialerEngine.Hangup(DialParameter dialParameter)
        {
            // A null parameter clears the profile name, so RasDevice.Hangup is called with null.
            _ProfileName = dialParameter == null ? null : dialParameter.ProfileName;
            return (this as IDialerEngine).Hangup();
        }

        Int64 IDialerEngine.GetLastErrorExtInfo(out WebExceptionStatus plExtError, out String pszBuffer)
        {
            plExtError = WebExceptionStatus.Success;
            // The text is the enum name of the last error, for example "ERROR_SUCCESS". plExtError
            // is always Success, because the RAS path has no web status.
            pszBuffer = _Res.error.ToString();
            return (Int64)_Res.error;
        }
    }
}
