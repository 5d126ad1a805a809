/*
 * Event data telling handlers whether a connection is up or is still being made.
 */
using System;

namespace _VelbeVia.Models.Events
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public bool IsConnect { get; set; }
        public bool IsConnecting { get; set; }
    }
}
