/*
 * Runs one outgoing TCP connection in a loop. Link cancels any earlier link and runs Run on a
 * background thread or on the caller's thread. Run resolves the host once, then repeatedly
 * connects, publishes the socket and stays in Receive until the connection ends; with
 * autoReconnect it waits five seconds and tries again. TxSend writes to whichever socket is
 * current, and UnLink cancels the loop and closes that socket. The state shared between the loop
 * and callers changes only under locker.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// TCP client: connects, hands on what it receives, reconnects when the connection drops, and
    /// checks a quiet connection with a heartbeat.
    /// </summary>
    public class SOLNOTECTcp : IDisposable
    {
        private const int cConnectMs = 5000;
        private const int cReconnectMs = 5000;

        public bool autoReconnect;
        /// <summary>Seconds of quiet before onHeartbeat is raised.</summary>
        public int heartbeatInterval = 60;
        /// <summary>Seconds after a heartbeat within which something must arrive, else the connection is dropped.</summary>
        public int heartbeatTimeout = 15;

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<Exception> onInvalidAddress;
        public Action onConnected;
        public Action onDisconnected;
        public Action<byte[]> onRx;
        public Action onHeartbeat;

        private readonly object locker = new object();
        private Socket socket;
        private CancellationTokenSource linkStop;

        /// <summary>True once a connection was made since Link, until UnLink.</summary>
        public bool isLinked { get; private set; }

        /// <summary>True while the connection is up.</summary>
        public bool isConnected { get; private set; }

        /// <summary>Connect to host:port, in the background or before returning.</summary>
        public void Link(string host, int port, bool background)
        {
            onConsole?.Invoke($"SOLNOTECTcp.Link {host}:{port}");
            // Cancels any earlier loop and closes its socket before a new one starts, and each
            // Link gets its own token.
            UnLink();
            CancellationTokenSource cts = new CancellationTokenSource();
            lock (locker)
                linkStop = cts;
            if (background)
                new Thread(() => Run(host, port, cts.Token)) { IsBackground = true, Name = "SOLNOTECTcp" }.Start();
            else
                Run(host, port, cts.Token);
        }

        private void Run(string host, int port, CancellationToken stop)
        {
            IPAddress[] addresses;
            try
            {
                if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
                    throw new ArgumentException("Not a host name or address: " + host);
                // Resolved once per Link. A bad name or failed lookup goes to onInvalidAddress and
                // is never retried, even with autoReconnect.
                addresses = Dns.GetHostAddresses(host);
            }
            catch (Exception e)
            {
                onInvalidAddress?.Invoke(e);
                return;
            }
            while (!stop.IsCancellationRequested)
            {
                Socket s = new Socket(SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    // A connect still pending after 5 s counts as failed. A refused connect
                    // surfaces from Wait as an AggregateException, whose base message is logged
                    // below.
                    if (!s.ConnectAsync(addresses, port, stop).AsTask().Wait(cConnectMs))
                        throw new TimeoutException("Connect timed out");
                    lock (locker)
                    {
                        // If UnLink ran during the connect, the loop ends without publishing the
                        // socket.
                        if (stop.IsCancellationRequested)
                            break;
                        socket = s;
                        isLinked = true;
                        isConnected = true;
                    }
                    onConsole?.Invoke("SOLNOTECTcp connected");
                    onConnected?.Invoke();
                    Receive(s, stop);
                }
                catch (Exception e)
                {
                    // After cancellation the error is expected, because UnLink closing the socket
                    // makes Receive throw, so it is not logged.
                    if (!stop.IsCancellationRequested)
                        onConsole?.Invoke("SOLNOTECTcp " + e.GetBaseException().Message);
                }
                bool wasConnected;
                lock (locker)
                {
                    // onDisconnected fires only if this socket was still the current one, so a
                    // drop caused by UnLink, which cleared socket, raises nothing.
                    wasConnected = isConnected && socket == s;
                    if (socket == s)
                        socket = null;
                    isConnected = false;
                }
                s.Dispose();
                if (wasConnected && !stop.IsCancellationRequested)
                    onDisconnected?.Invoke();
                // WaitOne returns true as soon as the link is cancelled, ending the loop at once
                // instead of after the 5 s delay.
                if (!autoReconnect || stop.WaitHandle.WaitOne(cReconnectMs))
                    break;
            }
        }

        /// <summary>Receive until the peer closes, the link is dropped or a heartbeat goes unanswered.</summary>
        private void Receive(Socket s, CancellationToken stop)
        {
            byte[] buffer = new byte[4096];
            DateTime lastRx = DateTime.UtcNow;
            DateTime? heartbeat = null;
            while (!stop.IsCancellationRequested)
            {
                // Waits up to 200 ms, since the argument is in microseconds. It also reports
                // readable when the peer has closed, and Receive then returns 0.
                if (s.Poll(200000, SelectMode.SelectRead))
                {
                    int count = s.Receive(buffer);
                    if (count == 0)
                        return;
                    lastRx = DateTime.UtcNow;
                    heartbeat = null;
                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);
                    onRx?.Invoke(data);
                }
                else if (heartbeat == null && DateTime.UtcNow - lastRx > TimeSpan.FromSeconds(heartbeatInterval))
                {
                    heartbeat = DateTime.UtcNow;
                    onHeartbeat?.Invoke();
                }
                else if (heartbeat != null && DateTime.UtcNow - heartbeat > TimeSpan.FromSeconds(heartbeatTimeout))
                {
                    onConsole?.Invoke("SOLNOTECTcp heartbeat unanswered");
                    return;
                }
            }
        }

        /// <summary>Send text; false when not connected or the send failed.</summary>
        public bool TxSend(string data)
        {
            Socket s;
            lock (locker)
                s = isConnected ? socket : null;
            try
            {
                // The socket is taken under the lock but used outside it; if UnLink disposes it
                // meanwhile, Send throws and the result is false. Characters outside ASCII are
                // sent as '?', and data that encodes to no bytes also gives false.
                return s != null && s.Send(Encoding.ASCII.GetBytes(data)) > 0;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECTcp.TxSend", e);
                return false;
            }
        }

        /// <summary>Close the connection and stop reconnecting; onDisconnected is not raised.</summary>
        public void UnLink()
        {
            lock (locker)
            {
                linkStop?.Cancel();
                linkStop = null;
                socket?.Dispose();
                socket = null;
                isConnected = false;
                isLinked = false;
            }
        }

        public void Dispose()
        {
            UnLink();
        }
    }
}
