/*
 * Adds error and protocol reporting to the master, tagged with the engine type, plus debug output
 * prefixed with the dialer ID. Both debug methods are conditional on DEBUG_OUT, so calls to them
 * are omitted unless that symbol is defined.
 */
using System;
using Fendavel.MSystemHlp.OS;
using System.Diagnostics;
using Fendavel.MSystemHlp;
using Fendavel.MInfraIS2.Info;
using MCommon.MInfraIS2;

namespace MCommon.Dialer
{
    /// <summary>
    /// Provides the base methods for executing the dial procedure. 
    /// </summary>
    partial class BaseDialEngine
    {
        private void SignalSetError(SystemErrorCodes error)
        {
            _master.SetError(_type, error);
            Debugout("<<SignalSetError: " + error.ToString());
        }
        protected void SignalAppendProtokoll(String Titel, String Value)
        {
            _master.AppendProtokoll(_type, Titel, Value);
            Debugout("<<SignalAppendProtokoll: " + Titel + " : "+Value);
        }

        protected String _ProfileName { get; set; }
        #region debug
        [Conditional("DEBUG_OUT")]
        protected void TraceUnexpectedException(Exception ex, String str)
        {
            Debugout("unException: " + str.ToString() + " : " + Environment.NewLine + ex.ToString());
        }
        [Conditional("DEBUG_OUT")]
        protected void Debugout(String str)
        {
            OutputHelper.WriteLine(_DialerID + " : " + str);
        }
        #endregion debug
    }
}
