// Stand-in for DotRas, the wrapper of Windows' Remote Access Service (RAS). Dialing connects when
// the entry is in the phone book and the credentials carry a user name; it talks to no VPN server.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace DotRas
{
    public enum RasConnectionState { OpenPort, Connected, Disconnected }

    public class StateChangedEventArgs : EventArgs
    {
        public RasConnectionState State { get; internal set; }
    }

    public class DialCompletedEventArgs : EventArgs
    {
        public bool Cancelled { get; internal set; }
        public bool TimedOut { get; internal set; }
        public Exception Error { get; internal set; }
        public bool Connected { get; internal set; }
    }

    public sealed class RasHandle
    {
    }

    public class RasConnection
    {
        private static readonly Dictionary<RasHandle, RasConnection> Active = new Dictionary<RasHandle, RasConnection>();
        private readonly RasHandle _handle;

        private RasConnection(RasHandle handle) { _handle = handle; }

        internal static void Add(RasHandle handle)
        {
            lock (Active) Active[handle] = new RasConnection(handle);
        }

        public static RasConnection GetActiveConnectionByHandle(RasHandle handle)
        {
            lock (Active) return handle != null && Active.TryGetValue(handle, out var connection) ? connection : null;
        }

        public void HangUp()
        {
            lock (Active) Active.Remove(_handle);
        }
    }

    public class RasDialer
    {
        private volatile bool _busy;
        private volatile bool _cancelled;

        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }
        public NetworkCredential Credentials { get; set; }
        public bool IsBusy => _busy;

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        /// <summary>
        /// Returns the handle at once; the state change and the completion are raised on another
        /// thread.
        /// </summary>
        public RasHandle DialAsync()
        {
            if (_busy) throw new InvalidOperationException("A dial is already in progress.");
            _busy = true;
            _cancelled = false;
            var handle = new RasHandle();
            ThreadPool.QueueUserWorkItem(_ => Dial(handle));
            return handle;
        }

        public void DialAsyncCancel()
        {
            // Only sets a flag that Dial reads once before checking the entry, so a cancel after
            // that point changes nothing; the real DotRas DialAsyncCancel stops a dial in
            // progress.
            _cancelled = true;
        }

        private void Dial(RasHandle handle)
        {
            var result = new DialCompletedEventArgs();
            if (_cancelled)
                result.Cancelled = true;
            else if (!RasPhoneBook.HasEntry(PhoneBookPath, EntryName))
                result.Error = new InvalidOperationException("The entry " + EntryName + " is not in the phone book.");
            else if (string.IsNullOrEmpty(Credentials?.UserName))
                result.Error = new InvalidOperationException("No user name was given.");
            else
                result.Connected = true;

            if (result.Connected)
                RasConnection.Add(handle);
            // Raises a single StateChanged, Connected or Disconnected; the real RasDialer raises
            // it for each RAS state as the dial proceeds.
            StateChanged?.Invoke(this, new StateChangedEventArgs { State = result.Connected ? RasConnectionState.Connected : RasConnectionState.Disconnected });
            _busy = false;
            DialCompleted?.Invoke(this, result);
        }
    }
}
