/*
 * The hotspot login session. Connect picks the provider for the hotspot authentication (WISPr
 * when the login is automatic, else by hand) and runs its steps on a worker thread, reporting
 * progress texts and the end state through the caller's callback and to the attached observer.
 * Hangup logs the provider out.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Fendavel.MSystemHlp.WLAN;

namespace MCommon.Dialer.HSSession
{
    internal class TMobileHSSession : IDialerSession, WLanProvider.IProviderEvents
    {
        public enum MSG_WLANCB
        {
            WLANCONNINTERNAL,
            WLANCONNEVENT,
        }

        /// <summary>
        /// WLANCONNEVENT: wparam a WLANCONNSTATE, lparam a boxed WLANERRES. WLANCONNINTERNAL:
        /// wparam a CONNINTERNAL_LEVEL, lparam the progress text.
        /// </summary>
        public delegate long tmobHS_cbfunc_t(IntPtr hConnection, MSG_WLANCB eType, Int64 wparam, object lparam);

        private WLanProvider _provider;
        private IDialerSessionCallback _observer;
        private tmobHS_cbfunc_t _callback;
        private IntPtr _hConnection;

        public WLANERRES Connect(IntPtr hConnection, tmobHS_cbfunc_t callback, ManualResetEvent breakEvent, String providerName,
            String user, String password, WlanHotspotAuthentication hotspotAuth)
        {
            _hConnection = hConnection;
            _callback = callback;
            WLanProvider provider;
            if (hotspotAuth.IsAutomaticLogin)
                provider = new WPTMobileWISPr(this, hotspotAuth, hotspotAuth.StartUrl, hotspotAuth.LogoutUrl, hotspotAuth.ProofOfLiveInterval);
            else
                provider = new WPTMobManual(this, hotspotAuth);
            _provider = provider;

            Thread worker = new Thread(() => RunLogin(provider, breakEvent, user, password));
            worker.Name = providerName;
            worker.IsBackground = true;
            worker.Start();
            return WLANERRES.NONE;
        }

        /// <summary>
        /// Runs the provider's steps in order; the first one that fails, or a set break event,
        /// ends the login as DISCONNECTED.
        /// </summary>
        private void RunLogin(WLanProvider provider, ManualResetEvent breakEvent, String user, String password)
        {
            List<Func<WLANERRES>> steps = new List<Func<WLANERRES>>();
            steps.Add(provider.Go2Authenticate);
            if (provider.WithAuthentication())
            {
                steps.Add(() => provider.DoAuthenticate(user, password, user, password));
                steps.Add(provider.ProcessAuthenticateOK);
            }
            steps.Add(provider.StartSessionManagement);
            steps.Add(provider.ProcessSessManagOK);

            foreach (Func<WLANERRES> step in steps)
            {
                // A break is the caller's own doing, so it ends the login without an error code.
                WLANERRES result = step();
                if (result != WLANERRES.NONE || (breakEvent != null && breakEvent.WaitOne(0)))
                {
                    ReportState(WLANCONNSTATE.DISCONNECTED, result);
                    return;
                }
            }
            ReportState(WLANCONNSTATE.CONNECTED, WLANERRES.NONE);
        }

        private void ReportState(WLANCONNSTATE eState, WLANERRES lError)
        {
            tmobHS_cbfunc_t callback = _callback;
            if (callback != null)
                callback(_hConnection, MSG_WLANCB.WLANCONNEVENT, (Int64)eState, lError);
            IDialerSessionCallback observer = _observer;
            if (observer != null)
                observer.SessionStateChanged(eState, lError);
        }

        public WLANERRES Hangup(IntPtr hConnection)
        {
            WLanProvider provider = Interlocked.Exchange(ref _provider, null);
            return provider == null ? WLANERRES.NONE : provider.Logout();
        }

        public Int64 GetLastErrorExtInfo(out WebExceptionStatus plExtError, out String pszBuffer)
        {
            WLanProvider provider = _provider;
            plExtError = WebExceptionStatus.Success;
            pszBuffer = null;
            if (provider == null)
                return 0;
            plExtError = provider.GetErrorFromInternet();
            return (Int64)provider.GetAuthenticateError(out pszBuffer);
        }

        public void Attach(IDialerSessionCallback callback)
        {
            _observer = callback;
        }

        #region WLanProvider.IProviderEvents
        void WLanProvider.IProviderEvents.ProviderProgressText(String text)
        {
            tmobHS_cbfunc_t callback = _callback;
            if (callback != null)
                callback(_hConnection, MSG_WLANCB.WLANCONNINTERNAL, (Int64)CONNINTERNAL_LEVEL.INFO, text);
        }

        // The keep-alive and login results are not reported beyond the session's end state.
        void WLanProvider.IProviderEvents.ProviderTimerEvent(WLANERRES error, Int64 lParam) { }
        void WLanProvider.IProviderEvents.ProviderSessManagResult(WLANERRES error, Int64 lParam) { }
        void WLanProvider.IProviderEvents.LoginFinished(WLANERRES error, Boolean isPrematurelyAuthenticated) { }
        void WLanProvider.IProviderEvents.HTTPRedirection(String location) { }
        #endregion
    }
}
