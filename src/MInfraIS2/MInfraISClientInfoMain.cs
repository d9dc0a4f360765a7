/*
 * Steers the info service's scan: it keeps the selected mask, the priority and the client data
 * root path last given, so that a scan can be started again with them, and passes each call on to
 * the service.
 */
using System;
using System.ServiceModel;

namespace MCommon.MInfraIS2
{
    public class MInfraISClientInfoMain
    {
        private readonly MInfraISClientInfoCBImpl _cbImpl;
        internal UInt32 _selectedMask;
        internal Int32 _prio;
        internal String _ClientDataRootPath;

        public MInfraISClientInfoMain(MInfraISClientInfoCBImpl cbImpl)
        {
            _cbImpl = cbImpl;
        }

        public void SelectMask(UInt32 mask)
        {
            _selectedMask = mask;
            Call(client => client.SelectMask(mask));
        }

        public void StartScan(Int32 prio, String clientDataRootPath)
        {
            _prio = prio;
            _ClientDataRootPath = clientDataRootPath;
            Call(client => client.StartScan(prio, clientDataRootPath));
        }

        public void StopScan()
        {
            Call(client => client.StopScan());
        }

        private void Call(Action<ClientInfoClient> call)
        {
            ClientInfoClient client = new ClientInfoClient(_cbImpl, _cbImpl._IMInfraISSerivceWatcher);
            try
            {
                call(client);
                client.Close();
            }
            catch (CommunicationException)
            {
                client.Abort();
                throw;
            }
        }
    }
}
