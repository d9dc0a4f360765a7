/*
 * Immutable event data for a client command and its two text parameters, all fixed by the
 * constructor because the setters are private.
 */
using Fendavel.MInfraIS2;
using System;

namespace MCommon
{
    public class ClientCommandEventArgs : EventArgs
    {
        public ClientCommandEventArgs(ClientCommand cmd, string param1, string param2)
        {
            Cmd = cmd;
            Param1 = param1;
            Param2 = param2;
        }

        public ClientCommand Cmd { get; private set; }

        public String Param1 { get; private set; }

        public String Param2 { get; private set; }
    }
}
