/*
 * Hotspot provider built on `WLanProvider`: its constructor only passes the events and hotspot
 * authentication to the base, and `Logout` does nothing but return NONE.
 */
using Fendavel.MSystemHlp.Web;
using Fendavel.MSystemHlp.WLAN;

namespace MCommon.Dialer.HSSession
{
    class WPTMobManual : WLanProvider
    {
        
        public WPTMobManual(IProviderEvents providerEvents, WlanHotspotAuthentication hotspotAuth)
            :base(providerEvents, hotspotAuth)
        {
        }

       

        public override WLANERRES Logout()
        {
            return WLANERRES.NONE;
        }
       
    }
}
