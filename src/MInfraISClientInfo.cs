/*
 * Keeps a client of the local info service and reacts to two system events for it. The constructor
 * subscribes to power-mode and user-preference changes on SystemEvents, and Dispose removes both
 * handlers and releases the Info client, the resume timer and the wait handle.
 * On suspend the scan in _main is stopped. On resume the synced lists are dropped at
 * once and the scan is restarted about six seconds later, either on a background thread or, if
 * that thread can't be started, on a timer that fires once. Preference changes read the proxy
 * settings and push them to the service for ClientGuid. The list getters all go through the lazily
 * created Info client, either directly or through the shadow lists kept by _cbImpl.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Fendavel.MSystemHlp;
using Fendavel.MInfraIS2.Info;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.Web;
using MCommon.MInfraIS2;
using Microsoft.Win32;
using System.ServiceModel;

namespace MCommon
{
    public class MInfraISClientInfo : IDisposable
    {
        /// <summary>
        /// Delay in milliseconds (6 seconds) before the scan restarts after resume; in the fallback
        /// path it is also the timer's due time and period.
        /// </summary>
        private const int WAIT_INTERVAL = 6000;

        /// <summary>
        /// Owns the scan; the resume path reuses the mask, priority and client data root path
        /// stored in its fields.
        /// </summary>
        private readonly MInfraISClientInfoMain _main;

        /// <summary>
        /// Used only by the resume fallback; it is disposed and cleared inside its own first
        /// callback, or disposed by Dispose.
        /// </summary>
        Timer _stateTimer;

        private MInfraISClientInfoCBImpl _cbImpl;

        /// <summary>
        /// Sent with every SetUserProxy call; until it is set it holds the default Guid.
        /// </summary>
        public Guid ClientGuid { get; set; }


        public MInfraISClientInfo(MInfraISClientInfoCBImpl cbImpl, MInfraISClientInfoMain main)
        {
            this._cbImpl = cbImpl;
            this._main = main;

            // Proxy has changed !
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            // after resume, the network sockets can be lost -> restart the scan
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }
        /// <summary>
        /// Starts unsignaled and nothing in this class sets it, so the wait in the resume thread
        /// always lasts the full WAIT_INTERVAL.
        /// </summary>
        ManualResetEvent _manuRestartEvent = new ManualResetEvent(false);
        /// <summary>
        /// Suspend stops the scan synchronously, while Resume defers the restart so the handler
        /// itself returns quickly.
        /// </summary>
        private void SystemEvents_PowerModeChanged(Object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {

                case PowerModes.Suspend:
                    {
                        Debugout(">>Power-Suspend -> StopScan");
                        // The callback is told about the suspend before the scan stops.
                        _cbImpl.SignalPowerEvent(e.Mode);
                        _main.StopScan();
                        Debugout("<<Power-Suspend -> StopScan");
                    } break;

                case PowerModes.Resume:
                    {
                        Debugout(">>Power-Resume -> StartScan");
                        try
                        {

                            // The thread first calls SyncListLost, then waits, signals the resume,
                            // restores the selection mask and starts the scan again, logging any
                            // exception instead of letting it escape.
                            ParameterizedThreadStart restartThread = new ParameterizedThreadStart(
                                    (state) =>
                                    {
                                        try
                                        {
                                            Debugout(" Power-Resume -> thread ");
                                            // state is the same object as this, passed in through
                                            // Thread.Start.
                                            var instance = (MInfraISClientInfo)state;

                                            instance._cbImpl.SyncListLost();

                                            _manuRestartEvent.WaitOne(WAIT_INTERVAL, false);

                                            Debugout(">>Power-Resume -> delayed processing StartScan");
                                            instance._cbImpl.SignalPowerEvent(PowerModes.Resume);
                                            // Mask, priority and path are read from _main's
                                            // fields, so the scan restarts with the values _main
                                            // holds at that moment.
                                            instance._main.SelectMask(this._main._selectedMask);
                                            instance._main.StartScan(this._main._prio, this._main._ClientDataRootPath);
                                            Debugout("<<Power-Resume -> delayed processing StartScan");

                                        }
                                        catch (Exception ex)
                                        {
                                            Debugout(" Power-Resume 3 Exception: " + ex.ToString());
                                        }
                                    });

                            var cleanupWorkThread = new Thread(restartThread);
                            cleanupWorkThread.Name = "wlanScanner AbortCleanup";
                            // As a background thread it does not keep the process alive during its
                            // delay.
                            cleanupWorkThread.IsBackground = true;
                            cleanupWorkThread.Start(this);

                        }
                        catch (Exception)
                        {
                            // This path runs only if creating or starting the thread threw; any
                            // earlier timer is disposed first so two pending restarts can't
                            // coexist.
                            try
                            {
                                if (_stateTimer != null)
                                {
                                    _stateTimer.Dispose();
                                    _stateTimer = null;
                                }
                            }
                            catch (Exception ex2)
                            {
                                Debugout(" Power-Resume 1 Exception: " + ex2.ToString());
                            }

                            // Here the lists are marked lost at once, and the timer supplies the
                            // six-second delay instead of the wait.
                            this._cbImpl.SyncListLost();

                            // Due time and period are both WAIT_INTERVAL, so the first callback
                            // comes after 6000 ms; the callback disposes the timer, so normally it
                            // fires only once.
                            this._stateTimer = new Timer(
                                    (state) =>
                                    {
                                        try
                                        {
                                            Debugout(">>Power-Resume -> delayed processing StartScan");
                                            var instance = (MInfraISClientInfo)state;

                                            instance._cbImpl.SignalPowerEvent(PowerModes.Resume);
                                            instance._main.SelectMask(this._main._selectedMask);
                                            instance._main.StartScan(this._main._prio, this._main._ClientDataRootPath);
                                            Debugout("<<Power-Resume -> delayed processing StartScan");
                                        }
                                        catch (Exception ex)
                                        {
                                            Debugout(" Power-Resume 2 Exception: " + ex.ToString());
                                        }
                                        // Disposal sits in its own try, so a failed restart still
                                        // removes the timer.
                                        try
                                        {
                                            Debugout(" Power-Resume -> delayed timer delete");
                                            var instance = (MInfraISClientInfo)state;
                                            instance._stateTimer.Dispose();
                                            instance._stateTimer = null;
                                        }
                                        catch (Exception ex)
                                        {
                                            Debugout(" Power-Resume 3 Exception: " + ex.ToString());
                                        }

                                    }, this, WAIT_INTERVAL, WAIT_INTERVAL);
                        }
                        Debugout("<<Power-Resume -> StartScan");
                    } break;

                // Status changes and any other mode are only logged.
                case PowerModes.StatusChange:
                default:
                    {
                        Debugout("<>Power-StatusChange");
                    } break;
            }
        }

        /// <summary>
        /// Removing new delegates for the same methods matches the subscribed ones, because
        /// delegate removal compares target and method; without this the static SystemEvents would
        /// keep this object reachable.
        /// </summary>
        public void Dispose()
        {
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            Info = null;
            if (_stateTimer != null)
                _stateTimer.Dispose();
            _manuRestartEvent.Close();
        }

        /// <summary>
        /// Backing field for Info; it is null until the first read and again after Info is set to
        /// null.
        /// </summary>
        ClientInfoClient info = null;
        readonly object _infoLock = new object();
        ///
        /// it is required to run this code in another thread context
        /// 
        internal ClientInfoClient Info
        {
            get
            {
                // Built on first use from _cbImpl and its service watcher; after Info is set to
                // null, the next read builds a new client.
                lock (_infoLock)
                {
                    if (info == null)
                    {
                        info = new ClientInfoClient(_cbImpl, this._cbImpl._IMInfraISSerivceWatcher);
                    }
                    return info;
                }
            }
            set
            {
                if (info != value)
                {
                    // Only assigning null disposes the current client; disposing a faulted WCF
                    // client can throw CommunicationObjectFaultedException or
                    // CommunicationException, which are ignored so the field is still cleared.
                    // Assigning a different non-null client replaces the old one without disposing
                    // it.
                    if (value == null)
                    {
                        var d = info as IDisposable;
                        if (d != null)
                        {
                            try
                            {
                                d.Dispose();
                            }
                            catch (CommunicationObjectFaultedException) {}
                            catch (CommunicationException) { }
                        }
                    }
                    info = value;
                }
            }
        }
        void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            try
            {
                Fendavel.MSystemHlp.Web.InternetProxySettings settings;
                // The settings are sent even when reading them fails, because the branch below
                // swaps in a new default instance.
                SystemErrorCodes err = IpRoutingHelper.GetProxySettings(out settings);
                if (err != SystemErrorCodes.ERROR_SUCCESS)
                {
                    //resetting proxy settings
                    settings = new Fendavel.MSystemHlp.Web.InternetProxySettings();
                }

                try
                {
                    // The service call runs on a background thread so the event handler returns at
                    // once; exceptions from the call are logged on that thread.
                    ThreadStart setProxySettingsThread = new ThreadStart(() =>
                    {
                        try
                        {
                            Info.SetUserProxy(ClientGuid, settings);
                        }
                        catch (Exception ex)
                        {
                            Debugout(" UserPreferenceChanged Exception: " + ex.ToString());
                        }
                    });

                    var workThread = new Thread(setProxySettingsThread);
                    workThread.Name = "UserPreferenceChanged";
                    workThread.IsBackground = true;
                    workThread.Start();
                }
                catch (Exception)
                {
                    // If the thread can't be started, the call is made on the current thread, and
                    // an exception from it is caught by the outer handler.
                    Info.SetUserProxy(ClientGuid, settings);
                }
            }
            catch (Exception ex)
            {
                Debugout(" UserPreferenceChanged Exception: " + ex.ToString());
            }
        }

        #region shadow lists
        /// <summary>
        /// Every getter in this region follows one rule: when _cbImpl.UseShadowLists is set, the
        /// list comes from _cbImpl, which is handed the Info client; otherwise it is fetched from
        /// Info directly. Either way, reading Info creates the client if none exists yet.
        /// </summary>
        public CMIOB_Adapter[] GetAdapterList()
        {
            CMIOB_Adapter[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetAdapterList(Info);
            }
            else
            {
                result = Info.GetCMIOB_AdapterList();
            }
            return result;
        }
        public CMIOB_IPMac[] GetIPMacObjects()
        {
            CMIOB_IPMac[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetIPMacList(Info);
            }
            else
            {
                result = Info.GetCMIOB_IPMacList();
            }
            return result;
        }
        public CMIOB_Connection[] GetConnectionObjects()
        {
            CMIOB_Connection[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetConnectionList(Info);
            }
            else
            {
                result = Info.GetCMIOB_ConnectionList();
            }

            return result;
        }
        public CMIOB_TR64Router[] GetTR64RouterObjects()
        {
            CMIOB_TR64Router[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetTR64RouterList(Info);
            }
            else
            {
                result = Info.GetCMIOB_TR64RouterList();
            }

            return result;
        }
        public CMIOB_RASEntry[] GetRASEntryObjects()
        {
            CMIOB_RASEntry[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetRASEntryList(Info);
            }
            else
            {
                result = Info.GetCMIOB_RASEntryList();
            }

            return result;
        }
        public CMIOB_WLanBssid[] GetWLanBssidObjects()
        {
            CMIOB_WLanBssid[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetWLanBssidList(Info);
            }
            else
            {
                result = Info.GetCMIOB_WLanBssidList();
            }

            return result;
        }
        public CMIOB_WLanProfile[] GetWLanProfileObjects()
        {
            CMIOB_WLanProfile[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetWLanProfileList(Info);
            }
            else
            {
                result = Info.GetCMIOB_WLanProfileList();
            }

            return result;
        }
        public CMIOB_ComputerExtended[] GetComputerExtendedObjects()
        {
            CMIOB_ComputerExtended[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetComputerExtendedList(Info);
            }
            else
            {
                result = Info.GetCMIOB_ComputerExtendedList();
            }

            return result;
        }
        public CMIOB_UPnPDevice[] GetUPnPDeviceObjects()
        {
            CMIOB_UPnPDevice[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetUPnPDeviceList(Info);
            }
            else
            {
                result = Info.GetCMIOB_UPnPDeviceList();
            }

            return result;
        }
        public CMIOB_MedienCenter[] GetMedienCenterObjects()
        {
            CMIOB_MedienCenter[] result = null;
            if (_cbImpl.UseShadowLists)
            {
                result = _cbImpl.GetMedienCenterList(Info);
            }
            else
            {
                result = Info.GetCMIOB_MedienCenterList();
            }

            return result;
        }
        #endregion shadow list

        /// <summary>
        /// Conditional on DEBUG_OUT, so calls to it, including the string concatenation in their
        /// arguments, are omitted unless that symbol is defined.
        /// </summary>
        [Conditional("DEBUG_OUT")]
        void Debugout(String str)
        {
            OutputHelper.WriteLine("mci: " + str);
        }


    }
}
