/*
 * Connects to a hotspot in two stages: an inner WLAN dial engine brings the adapter up, then a
 * hotspot session signs in with the stored credentials. `_DialState` records the current stage and
 * decides how callbacks from the WLAN engine and from the session become online-state signals to
 * the master. The WLAN engine is built with `_MasterFilter`, so its callbacks return through
 * `EngineCallbackFilter`, tagged as TMobileHS. Its online-state changes go to
 * `innerSignalOnlineStateChanged`, which starts the login on the first ONLINE. Every entry point
 * updates and returns the shared `_Res` object. The expected order is `Start`,
 * `PreCheckDialParam`, then `Dial` (`Dial` creates the WLAN engine itself if `Start` was skipped),
 * and `Hangup` logs out the session before it drops the WLAN link.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Fendavel.MSystemHlp;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.Web;
using MCommon.Dialer.HSSession;
using Fendavel.MSystemHlp.WLAN;
using Fendavel.MInfraIS2;



namespace MCommon.Dialer
{
    internal class TMobileHSDialEngine : BaseDialEngine, IDialerEngine
    {
       



        /// <summary>
        /// Set only by the parameterless `Hangup` and never cleared in this class. Once it is true,
        /// every `Hangup(bool)` call also hangs up the inner WLAN engine and marks the dial
        /// finished.
        /// </summary>
        private bool _HangupExtern = false;
       

        DialerEngineType IDialerEngine.DialerEngineType => _type;

        /// <summary>
        /// Stage of the two-stage dial. `innerSignalOnlineStateChanged`, `tmobHS_cbfunc_t`, `Break`
        /// and `AnalyzeEvent` branch on it.
        /// </summary>
        enum TMobileDialState
        {
            WlanDial = 0,
            TMobileLogin,
            TMobileKeepAlive,
            Hangup,
        }

        /// <summary>
        /// `Dial` resets this to WlanDial, the first WLAN ONLINE moves it to TMobileLogin, and
        /// `Hangup(false)` moves it to Hangup so that the OFFLINE that follows is not passed on.
        /// </summary>
        private TMobileDialState _DialState = TMobileDialState.WlanDial;

        /// <summary>
        /// `Dial` stores the credentials, and they are passed to the session's `Connect` once the
        /// WLAN link is online.
        /// </summary>
        private string _EMailUser { get; set; }
        private string _EMailKennwort { get; set; }
        private bool _StartTMobVPN {  get; set; }
        private WlanHotspotAuthentication _HotspotAuth { get; set; }

        /// <summary>
        /// Follows the session's latest WLANCONNEVENT: true only while the last state reported was
        /// CONNECTED. In the login stage, a repeated ONLINE from the WLAN engine reaches the master
        /// only while this is true.
        /// </summary>
        private bool _intern_CONNECTEDSignal = false;
        /// <summary>
        /// Inner WLAN engine, constructed with `_MasterFilter` so that its callbacks are rerouted
        /// through this engine.
        /// </summary>
        private IDialerEngine _WLanDialer = null;
        private DialResult _WLanDialerRes = null;




        #region IDialerEngine Membres

        /// <summary>
        /// Creates and starts the inner WLAN engine, then clears the result fields so that a
        /// hotspot result or error from an earlier run does not carry over.
        /// </summary>
        DialResult IDialerEngine.Start()
        {
            this._WLanDialer = new WLanDialEngine(_MasterFilter, _DialerID);
            if (this._WLanDialer != null)
            {
                // forward WLAN dialer master
                this._WLanDialer.Start();

                this._Res.TMobileHSResult = WLANERRES.NONE;
                this._Res.error = SystemErrorCodes.ERROR_SUCCESS;
                this._Res.DialError = DialError.undef_IFT; 
            }
            else
            {
                this._Res.error = SystemErrorCodes.ERROR_NOT_ENOUGH_MEMORY;
            }

            // Clears the shared session reference. The ONLINE handler calls `Connect` on it, so it
            // has to be set again before the WLAN link comes online.
            Connecting.TMobileHSSession = null;
            return this._Res;
        }

        /// <summary>
        /// Stops only the inner WLAN engine and does not touch the hotspot session.
        /// </summary>
        DialResult IDialerEngine.Stop()
        {
            DialResult Res = new DialResult(DialerEngineType.TMobileHS);

            if (this._WLanDialer != null)
            {
                DialResult lDialResultWLAN = this._WLanDialer.Stop();
                Res.WLanResult = lDialResultWLAN.WLanResult;
                Res.error = lDialResultWLAN.error;
            }

            if (Res.WLanResult != SystemErrorCodes.ERROR_SUCCESS)
            {
                Res.TMobileHSResult = WLANERRES.NOTCONNECTED;
            }
            return Res;
        }

        /// <summary>
        /// How a cancel is delivered depends on the stage. During the WLAN dial it is forwarded to
        /// the inner engine's `Break`. During the login it sets `_BreakEvent`, the event handed to
        /// the session's `Connect`. Nothing happens when no inner engine exists.
        /// </summary>
        DialResult IDialerEngine.Break()
        {
            if (this._WLanDialer != null)
            {
                if (_DialState == TMobileDialState.WlanDial)
                {
                    this._WLanDialerRes = this._WLanDialer.Break();
                }
                else if (_DialState == TMobileDialState.TMobileLogin)
                {
                    if (_BreakEvent != null)
                    {
                        _BreakEvent.Set();
                    }
                }

                // A dial that already finished without error is not reported as cancelled:
                // `WLanResult` is cleared to ERROR_SUCCESS. Otherwise the dial is marked finished
                // and, unless an error is already recorded, ERROR_CANCELLED is stored and
                // signalled to the master.
                if (_Res.IsDialFinished && !_Res.HasDialError)
                {
                    this._Res.WLanResult = SystemErrorCodes.ERROR_SUCCESS;
                }
                else
                {
                    _Res.IsDialFinished = true;
                    if (!_Res.HasDialError)
                    {
                        this._Res.WLanResult = SystemErrorCodes.ERROR_CANCELLED;
                        this.SignalSetError(this._Res.WLanResult);
                    }
                }
            }
            return this._Res;
        }

        /// <summary>
        /// Rejects a null parameter or an empty profile name with ERROR_INVALID_PARAMETER.
        /// Otherwise it clears the result and, in the WLAN stage, lets the inner engine check the
        /// parameters, copying its error fields only when it reports an error.
        /// </summary>
        DialResult IDialerEngine.PreCheckDialParam(DialParameter dialParameter, IntPtr Owner)
        {
            if (dialParameter == null || String.IsNullOrEmpty(dialParameter.ProfileName))
            {
                this._Res.HasDialError = true;
                this._Res.DialError = DialError.IFT_E_PARAMERROR;
                this._Res.TMobileHSResult = WLANERRES.NONE;
                this._Res.error = SystemErrorCodes.ERROR_INVALID_PARAMETER; //Wrong args: No profile name as a dial parameter
            }
            else
            {
                this._Res.IsDialFinished = false;
                this._Res.HasDialError = false;
                this._Res.DialError = DialError.S_OK;

                this._Res.TMobileHSResult = WLANERRES.NONE;
                this._Res.error = SystemErrorCodes.ERROR_SUCCESS;

                // Only the WLAN stage has parameters to check. If `Start` has not created the
                // inner engine, ERROR_INVALID_HANDLE is reported.
                if(_DialState == TMobileDialState.WlanDial)
                {
                    if (this._WLanDialer == null)
                    {
                        this._Res.HasDialError = true;
                        this._Res.DialError = DialError.IFT_E_PARAMERROR;
                        this._Res.error = SystemErrorCodes.ERROR_INVALID_HANDLE; // "Falsche Initialisierung"
                    }
                    else
                    {
                        this._WLanDialerRes = this._WLanDialer.PreCheckDialParam(dialParameter, Owner);

                        if (this._WLanDialerRes.HasDialError)
                        {
                            this._Res.HasDialError = this._WLanDialerRes.HasDialError;
                            this._Res.DialError = this._WLanDialerRes.DialError;
                            this._Res.error = _WLanDialerRes.error;
                        }
                    }
                }
                    
            }
            return this._Res;
        }

        /// <summary>
        /// Stores the profile, the adapter GUID, the credentials and the hotspot authentication,
        /// then dials only the WLAN stage. The login starts later from the ONLINE callback, not
        /// from this method.
        /// </summary>
        DialResult IDialerEngine.Dial(DialParameter dialParameter)
        {
            if (dialParameter == null || String.IsNullOrEmpty(dialParameter.ProfileName))
            {
                this._Res.HasDialError = true;
                this._Res.error = SystemErrorCodes.ERROR_INVALID_PARAMETER; //Wrong args: No profile name as a dial parameter
                this.SignalSetError(this._Res.error);
            }
            else
            {
                _ProfileName = dialParameter.ProfileName;
                // `_guid` identifies the dialed adapter. It is later compared with
                // `NetworkInterface.Id` and with the interface GUID of the best route.
                _guid = dialParameter.WLanGuid.Value;
                _Res.HasDialError = false;
                _EMailKennwort = dialParameter.EMailKennwort;
                _EMailUser = dialParameter.EMailUser;
                _StartTMobVPN = dialParameter.VPNClientafterDial;
                _HotspotAuth = dialParameter.HotspotAuth;
                // Resetting the stage lets a redial after an earlier login or hangup start again
                // with the WLAN connection.
                _DialState = TMobileDialState.WlanDial;
                // The break event of an earlier dial's Break must not cancel this dial's login.
                if (_BreakEvent != null)
                {
                    _BreakEvent.Reset();
                }

                if (this._WLanDialer == null)
                {
                    this._WLanDialer = new WLanDialEngine(this._MasterFilter, this._DialerID);

                    if (this._WLanDialer != null)
                    {
                        // forward wlan dialer to master
                        this._WLanDialer.Start();
                    }
                    else
                    {
                        this._Res.HasDialError = true;

                        this._Res.error = SystemErrorCodes.ERROR_NOT_ENOUGH_MEMORY;
                    }
                }


                // If the inner dial fails, the whole dial is marked finished with NOTCONNECTED. If
                // it succeeds, the dialing handle is kept because it becomes the connection handle
                // given to the session's `Connect`.
                if (this._WLanDialer != null)
                {
                    this._WLanDialerRes = this._WLanDialer.Dial(dialParameter);

                    if (this._WLanDialerRes.HasDialError)
                    {
                        this._Res.WLanResult = this._WLanDialerRes.WLanResult;
                        this._Res.IsDialFinished = true;
                        this._Res.HasDialError = true;
                        this._Res.TMobileHSResult = WLANERRES.NOTCONNECTED;
                    }
                    else
                    {
                        this._Res.DialingHandle = this._WLanDialerRes.DialingHandle;
                        this._Res.WLanResult = this._WLanDialerRes.WLanResult;
                    }
                }
            }
            return this._Res;
        }
        
        /// <summary>
        /// An external hangup sets `_HangupExtern` so that the WLAN link is dropped along with the
        /// session, then hangs up with signalling.
        /// </summary>
        DialResult IDialerEngine.Hangup()
        {
            _HangupExtern = true;

            return (this as IDialerEngine).Hangup(true);
        }

        /// <summary>
        /// When `withSignal` is true, signals DISCONNECTING, logs out the session if one exists,
        /// maps its result to a DialError, drops the WLAN link only for an external hangup, and
        /// ends with OFFLINE. When it is false, no state or error is reported to the master.
        /// </summary>
        DialResult IDialerEngine.Hangup(bool withSignal)
        {
            if(withSignal)
            {
                _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, OnlineState.DISCONNECTING, DialError.S_OK, this._Res);
            }
            
            
            if (Connecting.TMobileHSSession != null)
            {
                // A silent hangup switches to the Hangup stage, so `innerSignalOnlineStateChanged`
                // swallows the OFFLINE callback that the WLAN engine sends next.
                if (!withSignal )
                {
                    _DialState = TMobileDialState.Hangup;
                }
                
                this._Res.TMobileHSResult = Connecting.TMobileHSSession.Hangup(IntPtr.Zero);


                // Maps the logout result to a DialError. For example, UNEXP_NET_ERR becomes
                // IFT_E_DIAL_TMOBILE_OTHER, and any code not listed becomes
                // IFT_E_DIAL_WLANAPIERROR with ERROR_CAN_NOT_COMPLETE. The master learns about the
                // error only when `withSignal` is set.
                if (this._Res.TMobileHSResult != WLANERRES.NONE)
                {
                    switch (this._Res.TMobileHSResult)
                    {
                        case WLANERRES.UNEXP_NET_ERR:
                            this._Res.DialError = DialError.IFT_E_DIAL_TMOBILE_OTHER;
                            break;

                        case WLANERRES.PROVIDERHTTPSCERTEXPINVAL:
                            this._Res.DialError = DialError.IFT_E_DIAL_PROVIDERHTTPSCERTEXPINVAL;
                            break;
                        case WLANERRES.NAVIGATE_NOTOK:
                            this._Res.DialError = DialError.IFT_E_DIAL_NAVIGATE_NOTOK;
                            break;

                        case WLANERRES.STILLCONNECTED:
                            this._Res.DialError = DialError.IFT_E_DIAL_TMOBILE_SYSERROR;
                            break;
                        default:
                            this._Res.DialError = DialError.IFT_E_DIAL_WLANAPIERROR;
                            this._Res.error = SystemErrorCodes.ERROR_CAN_NOT_COMPLETE;
                            break;
                    }

                    if (withSignal)
                    {
                        this._master.SetDialCOMError(this._type, this._Res.DialError);
                        SignalSetError(this._Res.error);
                    }
                }
            }

            if (_WLanDialer != null)
            {
                // Only an external hangup takes the WLAN link down. An internal hangup leaves WLAN
                // connected and `IsDialFinished` false.
                if (this._HangupExtern)
                {
                    this._WLanDialer.Hangup(withSignal);
                    this._Res.IsDialFinished = true;
                }
                else
                {
                    this._Res.IsDialFinished = false;
                }
                
            }

            if (withSignal)
            {
                _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, OnlineState.OFFLINE, DialError.S_OK, this._Res);
            }
            
                            
            return this._Res;
        }

        /// <summary>
        /// Validates the parameter in the same way as `Dial`. A valid call acts like the
        /// parameterless `Hangup`, and the profile name is not used further.
        /// </summary>
        DialResult IDialerEngine.Hangup(DialParameter dialParameter)
        {
            if (dialParameter == null || String.IsNullOrEmpty(dialParameter.ProfileName))
            {
                this._Res.error = SystemErrorCodes.ERROR_INVALID_PARAMETER; //Wrong args: No profile name as a dial parameter
                this.SignalSetError(this._Res.error);
            }
            else
            {
                (this as IDialerEngine).Hangup();
            }
            return this._Res;
        }
        
        /// <summary>
        /// For the five hotspot-login DialErrors the extended error comes from the session, and for
        /// every other DialError it comes from the inner WLAN engine. For example, after `Hangup`
        /// maps UNEXP_NET_ERR to IFT_E_DIAL_TMOBILE_OTHER, the session is asked.
        /// </summary>
        Int64 IDialerEngine.GetLastErrorExtInfo(out System.Net.WebExceptionStatus plExtError, out String pszBuffer)
        {
            Int64 ret = 0;
            if (DialError.IFT_E_DIAL_TMOBILE_WRONGCREDENTIALS == this._Res.DialError
            || DialError.IFT_E_DIAL_TMOBILE_ACCESSNOTGRANTED == this._Res.DialError
            || DialError.IFT_E_DIAL_TMOBILE_NOMOREACCOUNT == this._Res.DialError
            || DialError.IFT_E_DIAL_TMOBILE_SYSERROR == this._Res.DialError
            || DialError.IFT_E_DIAL_TMOBILE_OTHER == this._Res.DialError)
            {
                ret = Connecting.TMobileHSSession.GetLastErrorExtInfo(out plExtError, out pszBuffer);
            }
            else
            {
                ret = this._WLanDialer.GetLastErrorExtInfo(out plExtError, out pszBuffer);
            }
            return ret;
        }

        /// <summary>
        /// The adapter and server addresses are those of the inner WLAN connection.
        /// </summary>
        SystemErrorCodes IDialerEngine.GetIPaddresses(out System.Net.IPAddress adapter, out System.Net.IPAddress server)
        {
            return this._WLanDialer.GetIPaddresses(out adapter, out server);
        }
        #endregion

        

        //##################################################################################
        #region "Callbacks"
        private void cdialer_SignalOnlineStateChanged(OnlineState eOnlineState, DialError DialError, WLANERRES lWLanError)
        {
            // Logs the state, DialError and session error, then reports to the master under the
            // TMobileHS type with the current `_Res`.
            SignalAppendProtokoll("SignalOnlineStateChanged", eOnlineState.ToString() + " : " + DialError.ToString() + " : " + lWLanError.ToString());

            _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, eOnlineState, DialError, this._Res);
        }
        #endregion

       
        //##################################################################################
        #region "Constructor"

        public TMobileHSDialEngine(IEngineCallback master, String DialerID)
            : base(DialerEngineType.TMobileHS, master, "TMob"+DialerID)
        {

            // The filter has to exist before any inner engine is created, because `Start` and
            // `Dial` pass it to the `WLanDialEngine` constructor.
            _MasterFilter = new EngineCallbackFilter(this, master);


        }

        private IEngineCallback _MasterFilter;

        /// <summary>
        /// Callback adapter handed to the inner WLAN engine. Almost every callback is forwarded to
        /// the real master with its type replaced by TMobileHS. Online-state changes instead go
        /// back to the owning engine, so the stage logic can intercept WLAN ONLINE and OFFLINE.
        /// </summary>
        private class EngineCallbackFilter : IEngineCallback
        {
            private TMobileHSDialEngine _Caller;
            private IEngineCallback _master;

            public EngineCallbackFilter(TMobileHSDialEngine caller, IEngineCallback master)
            {
                this._Caller = caller;
                this._master = master;
            }

            void IEngineCallback.AppendProtokoll(DialerEngineType Type, string Titel, string Value)
            {
                this._master.AppendProtokoll(DialerEngineType.TMobileHS, Titel, Value);
            }

            void IEngineCallback.SetError(DialerEngineType Type, SystemErrorCodes error)
            {
                this._master.SetError(DialerEngineType.TMobileHS, error);
            }

            void IEngineCallback.SendProgressMsg(DialerEngineType Type, DialState eState)
            {
                this._master.SendProgressMsg(DialerEngineType.TMobileHS, eState);
            }

            void IEngineCallback.SendProgressText(DialerEngineType Type, string pszProgressMsg)
            {
                this._master.SendProgressText(DialerEngineType.TMobileHS, pszProgressMsg);
            }
            
            void IEngineCallback.SignalProgressDialNumbernName(DialerEngineType Type, String pcConnectionNumber, String psRASDeviceName)
            {
                this._master.SignalProgressDialNumbernName(DialerEngineType.TMobileHS, pcConnectionNumber, psRASDeviceName);

            }

            void IEngineCallback.SignalOnlineStateChanged(DialerEngineType Type, OnlineState eOnlineState, DialError DialError, DialResult lDialResult)
            {
               
                this._Caller.innerSignalOnlineStateChanged(DialerEngineType.TMobileHS, eOnlineState, DialError, lDialResult);
            }
            
            void IEngineCallback.SignalDialStateChanged(DialerEngineType Type, DialState eDialState)
            {
                this._master.SignalDialStateChanged(DialerEngineType.TMobileHS, eDialState);
            }

            void IEngineCallback.SignalSubentryStateChanged(DialerEngineType Type, SubEntryState eSubentryState)
            {
                // This callback keeps the type it received instead of replacing it with TMobileHS.
                this._master.SignalSubentryStateChanged(Type, eSubentryState);
            }

         
            void IEngineCallback.ResetDialCOMError(DialerEngineType Type)
            {
                this._master.ResetDialCOMError(DialerEngineType.TMobileHS);
            }

            void IEngineCallback.SetDialCOMError(DialerEngineType Type, DialError error)
            {
                this._master.SetDialCOMError(DialerEngineType.TMobileHS, error);
            }

            void IEngineCallback.SignalProgressText(DialerEngineType Type, string IDS_Progress_Token, string str1, string str2, string str3)
            {
                this._master.SignalProgressText(DialerEngineType.TMobileHS, IDS_Progress_Token, str1, str2, str3);
            }
        }
        #endregion

        /// <summary>
        /// Reports an error to the master directly under the TMobileHS type.
        /// </summary>
        private void SignalSetError(SystemErrorCodes error)
        {
            this._master.SetError(DialerEngineType.TMobileHS, error);
        }

        private Guid _guid;

        /// <summary>
        /// Created on the first WLAN ONLINE and handed to the session's `Connect`. `Break` sets it
        /// during the login stage.
        /// </summary>
        private ManualResetEvent _BreakEvent = null;

        /// <summary>
        /// Receives the inner WLAN engine's online-state changes through the filter. The first
        /// ONLINE in the WLAN stage verifies the adapter and route, then starts the login. A later
        /// ONLINE reaches the master only after the session reported CONNECTED. OFFLINE is
        /// swallowed in the Hangup stage, and every other state is forwarded unchanged.
        /// </summary>
        private void innerSignalOnlineStateChanged(DialerEngineType Type, OnlineState eOnlineState, DialError DialError, DialResult lDialResult)
        {
            switch (eOnlineState)
            {
                case OnlineState.ONLINE:
                    if (_DialState == TMobileDialState.WlanDial)
                    {
                        if (_BreakEvent == null)
                        {
                            _BreakEvent = new ManualResetEvent(false);
                        }

                        // The stage changes before the checks, so a repeated ONLINE is sent to the
                        // else branch and cannot start a second `Connect`.
                        _DialState = TMobileDialState.TMobileLogin;

                        System.Net.IPAddress wlanAdapterIP = null;

                        System.Net.NetworkInformation.NetworkInterface wLanInterface = null;
                        System.Net.NetworkInformation.NetworkInterface[] tNetItems = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                        foreach (System.Net.NetworkInformation.NetworkInterface tLoopItem in tNetItems)
                        {
                            Guid id = new Guid(tLoopItem.Id);

                            if (id.CompareTo(_guid) == 0)
                            {
                                wLanInterface = tLoopItem;

                                for (int j = 0; j < wLanInterface.GetIPProperties().UnicastAddresses.Count; j++)
                                {
                                    System.Net.NetworkInformation.UnicastIPAddressInformation lIPaddress = wLanInterface.GetIPProperties().UnicastAddresses[j];

                                    if (lIPaddress.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        wlanAdapterIP = lIPaddress.Address;
                                    }
                                }
                                break;
                            }
                        }

                        //Stage Check if DNS Hostname is available
                        Boolean isDNSLookupExceptionSeen = false;
                        Boolean isWLanBestRoute = false;

                        // The route check runs only when the adapter and an IPv4 address were
                        // found. Otherwise `isWLanBestRoute` stays false, and the dial fails below
                        // as a wrong route.
                        if (wLanInterface != null && wlanAdapterIP != null)
                        {
                            try
                            {
                                System.Net.IPHostEntry lHostEntry = System.Net.Dns.GetHostEntry("hotspot.t-mobile.net");
                                if (lHostEntry.AddressList != null && lHostEntry.AddressList.Length > 0)
                                {
                                    SystemErrorCodes routeResult = SystemErrorCodes.ERROR_SUCCESS;
                                    Guid bestIntGuid = Guid.Empty;
                                    System.Net.IPAddress bestIntGateway = null;
                                    // Asks the routing table which interface would carry traffic
                                    // to the first resolved address of the login host. The check
                                    // passes only when the call returns ERROR_SUCCESS and that
                                    // interface is the dialed adapter.
                                    routeResult = IpRoutingHelper.GetBestRouteAndInterface(lHostEntry.AddressList[0], System.Net.IPAddress.Any, ref bestIntGuid, ref bestIntGateway);
                                    if (routeResult == SystemErrorCodes.ERROR_SUCCESS && bestIntGuid.Equals(_guid))
                                    {
                                        isWLanBestRoute = true;
                                    }
                                }
                            }
                            catch (System.Net.Sockets.SocketException)
                            {
                                // A failed name resolution is not treated as a wrong route. This
                                // flag lets the login go ahead anyway.
                                isDNSLookupExceptionSeen = true;
                            }
                        }

                        // The login is abandoned only when resolution succeeded, or never ran, and
                        // the route does not pass through the dialed adapter. It is then reported
                        // as OFFLINE with IFT_E_DIAL_TMOBILENOTBESTROUTE and
                        // WPAX_INCOMPATIBLE_SETTINGS, and the stage stays TMobileLogin.
                        if (!isDNSLookupExceptionSeen && !isWLanBestRoute)
                        {
                            DialError = DialError.IFT_E_DIAL_TMOBILENOTBESTROUTE;
                            lDialResult.DialError = DialError;
                            lDialResult.TMobileHSResult = WLANERRES.WPAX_INCOMPATIBLE_SETTINGS;
                            _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, OnlineState.OFFLINE, DialError,
                                lDialResult);
                            return;
                        }

                        // Starts the login on the connection handle saved by `Dial`. The session
                        // reports progress through `tmobHS_cbfunc_t`, and `_BreakEvent` is the
                        // event `Break` sets to cancel it.
                        Connecting.TMobileHSSession.Connect(this._Res.DialingHandle, this.tmobHS_cbfunc_t, _BreakEvent, "tmobile", _EMailUser, _EMailKennwort, _HotspotAuth);

                    }
                    else
                    {
                        // Repeated ONLINE signals are forwarded only once the session has reported
                        // CONNECTED.
                        if(_intern_CONNECTEDSignal)
                            _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, eOnlineState, DialError, lDialResult);
                        // don't call button new info .. wait for connected to t-mobile
                    }
                    break;
               

                

                case OnlineState.OFFLINE:
                    if (_DialState == TMobileDialState.Hangup)
                    {
                        // silent
                    }
                    else if (_DialState == TMobileDialState.TMobileLogin)
                    {
                        // if we have a last error .. it is relevant.. 
                        if (this.m_lLastConnectionError == WLANERRES.NONE)
                        {
                            DialError = this._Res.DialError; //get the last dial error from dial error bits detected in assessEvent !
                        }
                        _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, eOnlineState, DialError, lDialResult);
                    }
                    else
                    {
                        _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, eOnlineState, DialError, lDialResult);
                    }
                    break;

                default:
                    _master.SignalOnlineStateChanged(DialerEngineType.TMobileHS, eOnlineState, DialError, lDialResult);
                    break;

            }
        }

        private WLANCONNSTATE m_eLastState;
        private WLanDialEngine.WLanEvent m_eLastWLanEventError;

        /// <summary>
        /// Last session error other than NONE recorded by `AnalyzeEvent`. NONE makes an OFFLINE
        /// in the login stage report `_Res.DialError`.
        /// </summary>
        private WLANERRES m_lLastConnectionError = WLANERRES.NONE;

        /// <summary>
        /// Callback the session calls during `Connect`. It acts only in the login and keep-alive
        /// stages and always returns 1. For WLANCONNEVENT, `wparam` carries the connection state
        /// and `lparam` a WLANERRES.
        /// </summary>
        private long tmobHS_cbfunc_t(IntPtr hConnection, TMobileHSSession.MSG_WLANCB eType, Int64 wparam, object lparam)
        {

            if (_DialState == TMobileDialState.TMobileLogin)
            {
                switch (eType)
                {
                    case TMobileHSSession.MSG_WLANCB.WLANCONNINTERNAL:
                        break;

                    case TMobileHSSession.MSG_WLANCB.WLANCONNEVENT:
                        WLANCONNSTATE eState = (WLANCONNSTATE)wparam;
                        // Reset on every event, so the flag reflects only the latest state.
                        _intern_CONNECTEDSignal = false;
                        if (eState == WLANCONNSTATE.CONNECTED)
                        {
                            _intern_CONNECTEDSignal = true;
                        }

                        this.AnalyzeEvent(_DialState, eState, (WLANERRES)lparam);

                    break;

                    default:
                        break;
                }
                
            }
            else if(_DialState == TMobileDialState.TMobileKeepAlive)
            {
                switch (eType)
                {
                    case TMobileHSSession.MSG_WLANCB.WLANCONNEVENT:
                        WLANCONNSTATE eState = (WLANCONNSTATE)wparam;
                        // In the keep-alive stage, a session disconnect counts as a normal end:
                        // the dial is marked finished without error, and the inner WLAN link is
                        // hung up.
                        if (eState == WLANCONNSTATE.DISCONNECTED)
                        {
                            _Res.IsDialFinished = true;
                            _Res.HasDialError = false;
                            _Res.TMobileHSResult = WLANERRES.NOTCONNECTED;

                            _WLanDialer.Hangup();
                        }

                        break;

                    case TMobileHSSession.MSG_WLANCB.WLANCONNINTERNAL:
                        break;

                    default:
                        break;
                }
            }
                                
            return 1;
        }
   
        /// <summary>
        /// Acts only in the login stage. It passes the session state and error code through the
        /// inner engine's `priv_CheckDialEvent` and `priv_Event2GetIFTError`, and reports OFFLINE
        /// when that gives an error or a DISCONN event. It always returns true.
        /// </summary>
        private Boolean AnalyzeEvent(TMobileDialState dialState, WLANCONNSTATE eState, WLANERRES lWLanError)
        {
            switch (dialState)
            {
                case TMobileDialState.TMobileLogin:
                    {
                        WLanDialEngine.WLanEvent lWLanEvent = WLanDialEngine.WLanEvent.UNDEF;
                        DialError lDialError = DialError.S_OK;

                        // An undef state skips the event check, so `lWLanEvent` stays UNDEF and
                        // the last state is not overwritten.
                        if (WLANCONNSTATE.undef !=  eState)
                        {
                            this.m_eLastState = eState;
                            lWLanEvent = (this._WLanDialer as WLanDialEngine).priv_CheckDialEvent(eState, lWLanError);
                        }

                        // An error code other than NONE is recorded in the fields that later steer
                        // OFFLINE handling and `GetLastErrorExtInfo`.
                        if (WLANERRES.NONE != lWLanError)
                        {
                            this.m_eLastWLanEventError = lWLanEvent; //save last error ..
                            this.m_lLastConnectionError = lWLanError;
                            this._Res.TMobileHSResult = lWLanError;

                            lDialError = (this._WLanDialer as WLanDialEngine).priv_Event2GetIFTError(lWLanEvent, lWLanError);
                            this._Res.DialError = lDialError;
                        }

                        // A DISCONN event without an error code still reports OFFLINE, with S_OK.
                        if (DialError.S_OK != lDialError || lWLanEvent == WLanDialEngine.WLanEvent.DISCONN)
                        {
                            if (DialError.S_OK != lDialError)
                                cdialer_SetDialCOMError(lDialError);

                            this.cdialer_SignalOnlineStateChanged(OnlineState.OFFLINE, lDialError, this.m_lLastConnectionError);
                        }
                    }

                    break;

                case TMobileDialState.WlanDial:

                    break;

                case TMobileDialState.TMobileKeepAlive:

                    break;
            }

            return true;
        }

        //##################################################################################
        #region "Debug"
        [System.Diagnostics.Conditional("DEBUG_OUT")]
        private void Debugout(String str)
        {

        }
        #endregion
    }
}
