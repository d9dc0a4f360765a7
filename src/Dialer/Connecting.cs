/*
 * Holds process-wide dialer instances and the single TMobileHSSession, which are used from several
 * threads, so every access is guarded by one lock, _modulelock. The RAS, WLAN and TMobileHS
 * dialers are created on first read and can be replaced through their setters. The hangup helpers
 * build a DialParameter and call the matching dialer while holding the lock. The session property
 * creates the session on demand, and setting it to null hangs up and detaches the current session
 * before clearing it.
 */
using System;
using Fendavel.MSystemHlp;
using Fendavel.MSystemHlp.OS;
using Fendavel.MSystemHlp.Ras;
using MCommon.Dialer.HSSession;

namespace MCommon.Dialer
{
    public static class Connecting
    {
        /// <summary>
        /// Obtain the instance of type IDialer for establishing a RAS connection.
        /// </summary>
        public static IDialer RasDialer
        {
            get
            {
                lock (_modulelock)
                    if (_rasdialer == null)
                        _rasdialer = new Dialer(DialerEngineType.Ras);
                return _rasdialer;
            }
            set
            {
                lock (_modulelock)
                    _rasdialer = value;
            }
        }
        private static IDialer _rasdialer = null;


        /// <summary>
        /// Obtain the instance of type IDialer for establishing a wlan connection.
        /// </summary>
        public static IDialer WLanDialer
        {
            get
            {
                lock (_modulelock)
                    if (_wlandialer == null)
                        _wlandialer = new Dialer(DialerEngineType.WLanHS);
                return _wlandialer;
            }
            set
            {
                lock (_modulelock)
                    _wlandialer = value;
            }
        }
        private static IDialer _wlandialer = null;

        /// <summary>
        /// Obtain the instance of type IDialer for establishing a T-Mobile connection.
        /// </summary>
        public static IDialer TMobileDialer
        {
            get
            {
                lock (_modulelock)
                    if (_tmobiledialer == null)
                        _tmobiledialer = new Dialer(DialerEngineType.TMobileHS);
                return _tmobiledialer;
            }
            set
            {
                lock (_modulelock)
                    _tmobiledialer = value;
            }
        }
        private static IDialer _tmobiledialer = null;

        public static IDialerSession GetTMobileDialerSession()
        {
            // Unlike the TMobileHSSession property, this never creates a session; it returns null
            // when there is none.
            lock (_modulelock)
                if (__TMobileHSSession != null)
                    return __TMobileHSSession;
            return null;
        }

        public static DialResult RasHangup(String RasEntry, String DialProtocolFileName)
        {
            lock (_modulelock)
            {
                DialParameter dp = new DialParameter();
                dp.ProfileName = RasEntry;
                dp.DialProtocolFileName = DialProtocolFileName;
                // RasDialer takes _modulelock again, which is allowed because the lock is
                // reentrant on the same thread; the whole hangup therefore runs under the lock and
                // blocks other dialer and session access until it returns.
                return RasDialer.Hangup(dp, null);
            }
        }

        public static DialResult TMobileHSHangup(Guid interfaceGuid, String SSIDorProfileName, String DialProtocolFileName)
        {
            lock (_modulelock)
            {
                DialParameter dp = new DialParameter();
                dp.ProfileName = SSIDorProfileName;
                dp.WLanGuid = interfaceGuid;
                dp.DialProtocolFileName = DialProtocolFileName;
                return TMobileDialer.Hangup(dp, null);
            }
        }

        public static DialResult WLanDialHangup(Guid interfaceGuid, String SSIDorProfileName, String DialProtocolFileName)
        {
            lock (_modulelock)
            {
                DialParameter dp = new DialParameter();
                dp.ProfileName = SSIDorProfileName;
                dp.WLanGuid = interfaceGuid;
                dp.DialProtocolFileName = DialProtocolFileName;
                return WLanDialer.Hangup(dp, null);
            }
        }

        public static Boolean Link2TMobileObserver(IDialerSessionCallback callback)
        {
            Boolean result = false;

            // Returns true only when a session already exists; the callback is attached to that
            // session, and no new session is created.
            lock (_modulelock)
            {
                if (IsTMobileHSSessionAlive)
                {
                    IDialerSession session = __TMobileHSSession;
                    session.Attach(callback);
                    result = true;
                }
            }
            return result;
        }


        /*****************************************************************************************

Zugriff auf die T-Mobile Session
diese Datei wird von verschiedenen Threads benutzt

*****************************************************************************************/

        private static TMobileHSSession __TMobileHSSession = null;
        internal static bool IsTMobileHSSessionAlive
        {
            get
            {
                lock (_modulelock)
                    return (null != __TMobileHSSession);
            }
        }
        /// <summary>
        /// The one lock shared by every static member here; it is taken around each read and write
        /// of the dialers and the session.
        /// </summary>
        static object _modulelock = new object();
        internal static TMobileHSSession TMobileHSSession
        {
            get
            {
                lock (_modulelock)
                {
                    if (__TMobileHSSession == null)
                        __TMobileHSSession = new TMobileHSSession();
                    return __TMobileHSSession;
                }
            }
            set
            {
                lock (_modulelock)
                {
                    // Assigning null while a session exists first hangs it up and detaches its
                    // observer by attaching null; assigning null when the field is already null,
                    // or assigning a new session, only stores the value without touching the old
                    // one.
                    if (value == null)
                        if (value != __TMobileHSSession)
                        {
                            __TMobileHSSession.Hangup(IntPtr.Zero);
                            IDialerSession session = __TMobileHSSession;
                            session.Attach(null);
                        }
                    __TMobileHSSession = value;
                }
            }
        }

    }
}
