/*
 * Event arguments that carry a single settable sending flag.
 */
using System;

namespace PelraVik.OptiC3
{
    public class WtnSendingCommandEventArgs : EventArgs
    {
        bool isSending;

        public bool IsSending { get => isSending; set => isSending = value; }
    }
}
