/*
 * Event data holding a typed payload and a SignalTyp, which keeps its default until assigned.
 */
using Fendavel.MInfraIS2;
using System;

namespace MCommon
{
    public class MISCBCustomEventArgs<T> : EventArgs
    {
        public SignalTyp SignalTyp { get; set; }
        public T Data { get; set; }
        public MISCBCustomEventArgs(T data)
        {
            Data = data;
        }
    }
}
