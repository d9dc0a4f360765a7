/*
 * The dialer's public vocabulary: engine types, dial errors and states, the DialResult that an
 * engine updates and hands back from every entry point, the DialParameter a caller fills, and the
 * interfaces between a caller, the Dialer and its engine.
 */
using System;
using System.Net;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.WLAN;

namespace MCommon.Dialer
{
    public enum DialerEngineType
    {
        Ras,
        WLanHS,
        TMobileHS,
    }

    public enum DialError
    {
        undef_IFT = -1,
        S_OK = 0,
        IFT_E_PARAMERROR,
        IFT_E_DIAL_RASERROR,
        IFT_E_DIAL_WLANAPIERROR,
        IFT_E_DIAL_NAVIGATE_NOTOK,
        IFT_E_DIAL_PROVIDERHTTPSCERTEXPINVAL,
        IFT_E_DIAL_TMOBILENOTBESTROUTE,
        IFT_E_DIAL_TMOBILE_WRONGCREDENTIALS,
        IFT_E_DIAL_TMOBILE_ACCESSNOTGRANTED,
        IFT_E_DIAL_TMOBILE_NOMOREACCOUNT,
        IFT_E_DIAL_TMOBILE_SYSERROR,
        IFT_E_DIAL_TMOBILE_OTHER,
    }

    public enum DialState
    {
        Connecting,
        Connected,
        Disconnecting,
    }

    public enum OnlineState
    {
        OFFLINE,
        ONLINE,
        DISCONNECTING,
    }

    public enum SubEntryState
    {
        CONNECTED,
        DISCONNECTED,
    }

    public class DialResult
    {
        public DialResult(DialerEngineType type)
        {
            EngineType = type;
        }

        public DialerEngineType EngineType { get; private set; }
        public bool IsDialFinished { get; set; }
        public bool HasDialError { get; set; }
        public DialError DialError { get; set; }
        public WLANERRES TMobileHSResult { get; set; }
        public SystemErrorCodes WLanResult { get; set; }
        public SystemErrorCodes error { get; set; }
        public IntPtr DialingHandle { get; set; }
    }

    public class DialParameter
    {
        /// <summary>RAS phonebook entry, or the WLAN profile (SSID).</summary>
        public String ProfileName { get; set; }
        /// <summary>When set, every protocol line of the dial or hangup is appended to this file.</summary>
        public String DialProtocolFileName { get; set; }
        public Guid? WLanGuid { get; set; }
        public String EMailUser { get; set; }
        public String EMailKennwort { get; set; }
        public bool VPNClientafterDial { get; set; }
        public WlanHotspotAuthentication HotspotAuth { get; set; }
    }

    /// <summary>
    /// What an engine reports to its master, each tagged with the engine type.
    /// </summary>
    public interface IEngineCallback
    {
        void AppendProtokoll(DialerEngineType Type, String Titel, String Value);
        void SetError(DialerEngineType Type, SystemErrorCodes error);
        void SendProgressMsg(DialerEngineType Type, DialState eState);
        void SendProgressText(DialerEngineType Type, String pszProgressMsg);
        void SignalProgressDialNumbernName(DialerEngineType Type, String pcConnectionNumber, String psRASDeviceName);
        void SignalOnlineStateChanged(DialerEngineType Type, OnlineState eOnlineState, DialError DialError, DialResult lDialResult);
        void SignalDialStateChanged(DialerEngineType Type, DialState eDialState);
        void SignalSubentryStateChanged(DialerEngineType Type, SubEntryState eSubentryState);
        void ResetDialCOMError(DialerEngineType Type);
        void SetDialCOMError(DialerEngineType Type, DialError error);
        void SignalProgressText(DialerEngineType Type, String IDS_Progress_Token, String str1, String str2, String str3);
    }

    internal interface IDialerEngine
    {
        DialerEngineType DialerEngineType { get; }
        DialResult Start();
        DialResult Stop();
        DialResult Break();
        DialResult PreCheckDialParam(DialParameter dialParameter, IntPtr Owner);
        DialResult Dial(DialParameter dialParameter);
        DialResult Hangup();
        DialResult Hangup(bool withSignal);
        DialResult Hangup(DialParameter dialParameter);
        Int64 GetLastErrorExtInfo(out WebExceptionStatus plExtError, out String pszBuffer);
        SystemErrorCodes GetIPaddresses(out IPAddress adapter, out IPAddress server);
    }

    /// <summary>
    /// A dialer of one engine type, as Connecting hands it out. The callback given with Dial or
    /// Hangup receives what the engine reports; a null callback keeps the one given before.
    /// </summary>
    public interface IDialer
    {
        DialResult Dial(DialParameter dialParameter, IEngineCallback callback);
        DialResult Break();
        DialResult Hangup(DialParameter dialParameter, IEngineCallback callback);
        Int64 GetLastErrorExtInfo(out WebExceptionStatus plExtError, out String pszBuffer);
        SystemErrorCodes GetIPaddresses(out IPAddress adapter, out IPAddress server);
    }

    public interface IDialerSession
    {
        void Attach(IDialerSessionCallback callback);
    }

    /// <summary>
    /// Implemented by the library's caller to observe the hotspot session's state.
    /// </summary>
    public interface IDialerSessionCallback
    {
        void SessionStateChanged(WLANCONNSTATE eState, WLANERRES lError);
    }
}
