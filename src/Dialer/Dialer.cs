/*
 * A dialer of one engine type. It creates its engine with itself as the engine's master, runs a
 * dial as Start, PreCheckDialParam and Dial, and passes every callback of the engine on to the
 * callback given with the current Dial or Hangup. Protocol lines are also appended to the
 * DialParameter's protocol file when one is named.
 */
using System;
using System.IO;
using System.Net;
using Fendavel.MSystemHlp.OS;

namespace MCommon.Dialer
{
    /// <summary>
    /// The Dialer passes itself to its engine as the master, so every engine report arrives here
    /// first. Protocol lines are written to the file named in the current DialParameter and then
    /// forwarded to _callback.
    /// </summary>
    internal class Dialer : IDialer, IEngineCallback
    {
        /// <summary>
        /// The engine is chosen once in the constructor and kept for the lifetime of the Dialer.
        /// </summary>
        private readonly IDialerEngine _engine;
        /// <summary>
        /// _callback is the last non-null callback given to Dial or Hangup. Until one is given,
        /// every forward is skipped.
        /// </summary>
        private IEngineCallback _callback;
        /// <summary>
        /// _dialParameter is replaced by every Dial and Hangup, even with null, and AppendProtokoll
        /// reads it for the protocol file name.
        /// </summary>
        private DialParameter _dialParameter;

        public Dialer(DialerEngineType type)
        {
            // Only Ras and WLanHS are matched by name; TMobileHS and any other value fall through
            // to the default. The engine's DialerID is the type's name, for example "Ras".
            switch (type)
            {
                case DialerEngineType.Ras:
                    _engine = new RasDialEngine(this, type.ToString());
                    break;
                case DialerEngineType.WLanHS:
                    _engine = new WLanDialEngine(this, type.ToString());
                    break;
                default:
                    _engine = new TMobileHSDialEngine(this, type.ToString());
                    break;
            }
        }

        /// <summary>
        /// A null callback keeps the earlier one, but the DialParameter is always replaced.
        /// </summary>
        private void Use(DialParameter dialParameter, IEngineCallback callback)
        {
            _dialParameter = dialParameter;
            if (callback != null)
                _callback = callback;
        }

        public DialResult Dial(DialParameter dialParameter, IEngineCallback callback)
        {
            // Use runs before Start, so reports made during Start, the pre-check or the dial
            // already go to the new callback and protocol file.
            Use(dialParameter, callback);
            // The result of Start is discarded. For RAS, Start creates the DialResult that
            // PreCheckDialParam and Dial then update and return.
            _engine.Start();
            DialResult result = _engine.PreCheckDialParam(dialParameter, IntPtr.Zero);
            // A failed pre-check returns early and the engine's Dial never runs. For RAS, an empty
            // ProfileName comes back as IFT_E_PARAMERROR with ERROR_INVALID_PARAMETER.
            if (result.HasDialError)
                return result;
            return _engine.Dial(dialParameter);
        }

        public DialResult Break()
        {
            return _engine.Break();
        }

        /// <summary>
        /// Hangup does not call Start, so the engine keeps updating the DialResult it already
        /// holds.
        /// </summary>
        public DialResult Hangup(DialParameter dialParameter, IEngineCallback callback)
        {
            Use(dialParameter, callback);
            return _engine.Hangup(dialParameter);
        }

        public Int64 GetLastErrorExtInfo(out WebExceptionStatus plExtError, out String pszBuffer)
        {
            return _engine.GetLastErrorExtInfo(out plExtError, out pszBuffer);
        }

        public SystemErrorCodes GetIPaddresses(out IPAddress adapter, out IPAddress server)
        {
            return _engine.GetIPaddresses(out adapter, out server);
        }

        #region IEngineCallback
        void IEngineCallback.AppendProtokoll(DialerEngineType Type, String Titel, String Value)
        {
            // The field is read once into a local, so the null check and the file write use the
            // same parameter.
            DialParameter dialParameter = _dialParameter;
            // For the title "Dial" and the value "Office : ERROR_SUCCESS" from a RAS engine, the
            // line written is "Ras Dial : Office : ERROR_SUCCESS".
            if (dialParameter != null && !String.IsNullOrEmpty(dialParameter.DialProtocolFileName))
                File.AppendAllText(dialParameter.DialProtocolFileName, Type + " " + Titel + " : " + Value + Environment.NewLine);
            // The file is written before the callback is called, so both get the same line.
            if (_callback != null) _callback.AppendProtokoll(Type, Titel, Value);
        }

        void IEngineCallback.SetError(DialerEngineType Type, SystemErrorCodes error)
        {
            if (_callback != null) _callback.SetError(Type, error);
        }

        void IEngineCallback.SendProgressMsg(DialerEngineType Type, DialState eState)
        {
            if (_callback != null) _callback.SendProgressMsg(Type, eState);
        }

        void IEngineCallback.SendProgressText(DialerEngineType Type, String pszProgressMsg)
        {
            if (_callback != null) _callback.SendProgressText(Type, pszProgressMsg);
        }

        void IEngineCallback.SignalProgressDialNumbernName(DialerEngineType Type, String pcConnectionNumber, String psRASDeviceName)
        {
            if (_callback != null) _callback.SignalProgressDialNumbernName(Type, pcConnectionNumber, psRASDeviceName);
        }

        void IEngineCallback.SignalOnlineStateChanged(DialerEngineType Type, OnlineState eOnlineState, DialError DialError, DialResult lDialResult)
        {
            if (_callback != null) _callback.SignalOnlineStateChanged(Type, eOnlineState, DialError, lDialResult);
        }

        void IEngineCallback.SignalDialStateChanged(DialerEngineType Type, DialState eDialState)
        {
            if (_callback != null) _callback.SignalDialStateChanged(Type, eDialState);
        }

        void IEngineCallback.SignalSubentryStateChanged(DialerEngineType Type, SubEntryState eSubentryState)
        {
            if (_callback != null) _callback.SignalSubentryStateChanged(Type, eSubentryState);
        }

        void IEngineCallback.ResetDialCOMError(DialerEngineType Type)
        {
            if (_callback != null) _callback.ResetDialCOMError(Type);
        }

        void IEngineCallback.SetDialCOMError(DialerEngineType Type, DialError error)
        {
            if (_callback != null) _callback.SetDialCOMError(Type, error);
        }

        void IEngineCallback.SignalProgressText(DialerEngineType Type, String IDS_Progress_Token, String str1, String str2, String str3)
        {
            if (_callback != null) _callback.SignalProgressText(Type, IDS_Progress_Token, str1, str2, str3);
        }
        #endregion IEngineCallback
    }
}
