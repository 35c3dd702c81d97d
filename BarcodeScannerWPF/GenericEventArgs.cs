/*
 * Carries one value of any type to an event's handlers.
 */
using System;

namespace BarcodeScannerWPF
{
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
