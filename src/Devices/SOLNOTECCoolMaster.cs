using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// CoolMaster gateway driver over TCP or a serial stream.
    /// On link it primes identity, unit props and unit status, then polls unit status.
    /// Each command is answered with "OK" or an error line; other lines are collected as its reply.
    /// </summary>
    public class SOLNOTECCoolMaster : SOLNOTECBaseActions
    {
        /// <summary>
        /// Port used when Link is given zero or a negative port.
        /// </summary>
        public const int cDefaultPort = 10102;

        /// <summary>Status poll interval.</summary>
        public const int cPollSeconds = 30;

        /// <summary>Coalescing window for per-unit refreshes after a command.</summary>
        public const int cRefreshSeconds = 3;

        /// <summary>Retry interval after a failed priming cycle.</summary>
        public const int cRetrySeconds = 5;

        /// <summary>Consecutive reply timeouts before all units are marked unavailable.</summary>
        public const int cFailures = 3;

        /// <summary>Serial transmit - the controller writes the command line out its port.</summary>
        public Action<string> onSend;

        /// <summary>
        /// Raised after units are marked unavailable on a TCP disconnect, so listeners see the
        /// final state.
        /// </summary>
        public Action onDisconnected;

        /// <summary>IP transport (null for serial).</summary>
        private SOLNOTECTcp tcp;

        /// <summary>FIFO request/reply queue - one command awaits its reply at a time.</summary>
        private PCQueue<PendingCommand> queue;

        /// <summary>Periodic status poll.</summary>
        private SOLNOTECPolling poller;

        /// <summary>Retry after a failed priming cycle.</summary>
        private SOLNOTECTimer retryTimer;

        /// <summary>Coalesced per-unit refresh.</summary>
        private SOLNOTECTimer refreshTimer;

        /// <summary>Command awaiting its reply (valid only while pending).</summary>
        private PendingCommand pending;

        /// <summary>True while a status poll is outstanding.</summary>
        private volatile bool isPolling;

        /// <summary>True while the identity/props/status priming chain runs.</summary>
        private volatile bool isCurating;

        /// <summary>Consecutive reply timeouts (surfaces availability).</summary>
        private int timeouts;

        /// <summary>Milliseconds to wait for a command's reply.</summary>
        public int replyMs = 5000;

        /// <summary>Unit IDs seen in status replies (discovery order).</summary>
        private readonly Dictionary<string, CoolMasterUnit> units = new Dictionary<string, CoolMasterUnit>();
        /// <summary>
        /// Props by unit ID, filled while priming and read when a status line first creates that
        /// unit; a unit first seen before props arrived gets null props.
        /// </summary>
        private readonly Dictionary<string, CoolMasterProps> props = new Dictionary<string, CoolMasterProps>();

        /// <summary>Unit IDs with a coalesced refresh waiting to fire.</summary>
        private readonly HashSet<string> refreshUids = new HashSet<string>();

        /// <summary>Bytes of an unterminated line awaiting its newline.</summary>
        private readonly StringBuilder lineBuffer = new StringBuilder();
        /// <summary>
        /// Guards pending and the replied reset, so the receive thread and the queue worker never
        /// disagree on which command a line belongs to.
        /// </summary>
        private readonly object pendingLock = new object();
        /// <summary>
        /// Signalled by an OK or error line, or by UnLink and disconnect to release a waiting
        /// worker early.
        /// </summary>
        private readonly AutoResetEvent replied = new AutoResetEvent(false);

        /// <summary>Status command - falls back to the alternative when the gateway rejects it.</summary>
        private string statusCommand = "LL";

        /// <summary>Reply fragments that mark a command as failed.</summary>
        private static readonly string[] cErrors = new string[]
        {
            "Unknown Command",
            "Bad Format",
            "Bad Parameter",
            "Unit Not Exist",
            "Unknown Unit",
            "Operation Failed",
            "Not Supported",
            "Out Of Range",
            "Invalid",
            "Timeout",
            "Busy",
            "Not Allowed",
            "Syntax",
            "Denied",
            "Locked",
            "No Response",
            "Failed"
        };

        /// <summary>True when the caller works in Celsius.</summary>
        public bool isCelsius { get; private set; }

        /// <summary>True while a link is open or held.</summary>
        public bool isLinked { get; private set; }

        /// <summary>True for a directly connected serial gateway.</summary>
        public bool isSerial { get; private set; }

        /// <summary>True once the priming chain completed.</summary>
        public bool isDiscovered { get; private set; }

        /// <summary>True when the gateway works in Celsius.</summary>
        public bool gatewayCelsius { get; private set; } = true;

        /// <summary>Serial number reported by the gateway.</summary>
        public string SerialNumber { get; private set; } = string.Empty;

        /// <summary>Firmware version reported by the gateway.</summary>
        public string Version { get; private set; } = string.Empty;

        /// <summary>All unit devices discovered on this gateway.</summary>
        public IEnumerable<SOLNOTECBaseDevice> Devices
        {
            get
            {
                // The copy is returned so callers can iterate while discovery adds units.
                lock (units)                      // a dictionary cannot be enumerated while discovery mutates it
                    return units.Values.Cast<SOLNOTECBaseDevice>().ToList();
            }
        }

        public override string ToString()
        {
            return "SOLNOTECCoolMaster: SerialNumber=" + SerialNumber + " Version=" + Version;
        }

        #region Links

        public override void Dispose()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.Dispose");
            // UnLink runs before base.Dispose so the transport, timers and queue stop while the
            // base members they call are still in place.
            UnLink();
            base.Dispose();
            replied.Dispose();
        }

        /// <summary>
        /// Link to the gateway over TCP.
        /// </summary>
        public bool Link(string host, int port, bool celsius)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.Link host={0} port={1} celsius={2}", host, port, celsius));
            try
            {
                // Every Link starts from scratch: the old transport, timers and all learned units
                // are dropped first.
                UnLink();
                // The queue and poller must exist before the transport can raise onConnected,
                // which queues the priming commands.
                LinkCommon(celsius, false);
                tcp = new SOLNOTECTcp
                {
                    autoReconnect = true,
                    heartbeatInterval = 90,
                    heartbeatTimeout = 15
                };
                tcp.onConsole = onConsole;
                tcp.onException = onException;
                tcp.onInvalidAddress = OnInvalidAddress;
                tcp.onConnected = OnConnected;
                tcp.onDisconnected = OnDisconnected;
                tcp.onRx = OnRx;
                tcp.onHeartbeat = OnHeartbeat;
                // The reply is only true if the connect finished synchronously; otherwise priming
                // starts later from OnConnected or the poll tick.
                tcp.Link(host, (port <= 0) ? cDefaultPort : port, true);
                return tcp.isLinked;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCoolMaster.Link", e);
            }
            return false;
        }

        /// <summary>
        /// Link to a serially connected gateway. The controller supplies the stream via Received and onSend.
        /// </summary>
        public void LinkSerial(bool celsius)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.LinkSerial celsius={0}", celsius));
            try
            {
                UnLink();
                LinkCommon(celsius, true);
                // Serial has no connected event, so priming starts here; if onSend is not yet set,
                // the commands time out and the poll tick primes again.
                Prime();  // no link event to drive us - the port is open
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCoolMaster.LinkSerial", e);
            }
        }

        /// <summary>Arm the queue and poller for a (re)link - IP and serial.</summary>
        private void LinkCommon(bool celsius, bool serial)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.LinkCommon celsius={0} serial={1}", celsius, serial));
            onBegin?.Invoke();
            isCelsius = celsius;
            isSerial = serial;
            isDiscovered = false;
            // Each link first tries LL again, even if an earlier link fell back to GL.
            statusCommand = "LL";
            timeouts = 0;
            lock (lineBuffer)
                lineBuffer.Clear();
            // A new queue per link drops any commands left from the previous link.
            queue = new PCQueue<PendingCommand>(nameof(SOLNOTECCoolMaster), ThreadPriority.Normal, 500);
            queue.onDequeued += OnCommand;
            poller = new SOLNOTECPolling();
            poller.onConsole = onConsole;
            poller.onException = onException;
            poller.onTimedout += OnPoll;
            // The poller runs even before discovery; while undiscovered, its ticks retry priming
            // instead of polling.
            poller.Start(cPollSeconds);
            isLinked = true;
        }

        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke("SOLNOTECCoolMaster.setConsole");
            if (tcp != null)
                tcp.onConsole = console;
            if (poller != null)
                poller.onConsole = console;
            foreach (SOLNOTECBaseDevice device in Devices)
                device.onConsole = console;
        }

        /// <summary>Drop the transport, timers, queue and all learned units.</summary>
        public void UnLink()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.UnLink");
            isLinked = false;
            tcp?.UnLink();
            tcp?.Dispose();
            tcp = null;
            poller?.Dispose();
            poller = null;
            retryTimer?.Dispose();
            retryTimer = null;
            refreshTimer?.Dispose();
            refreshTimer = null;
            // Set before disposing the queue so the worker thread is not blocked on WaitOne during
            // disposal.
            replied.Set();                  // release any command waiting on a reply
            queue?.Dispose();
            queue = null;
            // Unit, props and refresh sets share the units lock, so clearing them together never
            // leaves a half-cleared state visible.
            lock (units)
            {
                units.Clear();
                props.Clear();
                refreshUids.Clear();
            }
            isPolling = false;
            isCurating = false;
        }

        #endregion Links

        #region Discovery / curation

        /// <summary>Link is up - learn what is there.</summary>
        private void OnConnected()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.OnConnected");
            Prime();
        }

        /// <summary>Link dropped - mark all units unavailable.</summary>
        private void OnDisconnected()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.OnDisconnected");
            // Units are kept but marked unavailable; a reconnect re-primes and status replies
            // update them in place.
            SetAvailable(false);
            replied.Set();                  // release any command waiting on a reply
            onDisconnected?.Invoke();
        }

        /// <summary>
        /// Priming chain: identity, then unit props, then unit status.
        /// </summary>
        private void Prime()
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.Prime isCurating={0}", isCurating));
            // Guards against a second chain while one runs; the flag is cleared only by OnPrimed,
            // ScheduleRetry or UnLink.
            if (isCurating)
            {
                return;
            }
            isCurating = true;
            // The three commands are queued back to back and run in order on the single worker, so
            // props are in place before status creates units.
            Queue("AB_0", OnIdentity);
            Queue("PROPS", OnProps);
            Queue(statusCommand, OnPrimeStatus);
        }

        /// <summary>Identity reply - "key: value" lines holding serial number, version and temperature scale.</summary>
        private void OnIdentity(bool done, List<string> reply)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.OnIdentity Success={0} Count={1}", done, reply.Count));
            // A failed identity reply does not stop the chain; props and status still run and
            // identity stays as before.
            if (!done)
            {
                return;
            }
            int index;
            string key, value;
            foreach (string line in reply)
            {
                // Requires at least one character before the colon; lines starting with ':' or
                // without one are ignored.
                index = line.IndexOf(':');
                if (index > 0)
                {
                    key = line.Substring(0, index).Trim();
                    value = line.Substring(index + 1).Trim();
                    if (key.Equals("Serial", StringComparison.OrdinalIgnoreCase))
                    {
                        SerialNumber = value;
                    }
                    else if (key.Equals("Version", StringComparison.OrdinalIgnoreCase))
                    {
                        Version = value;
                    }
                    else if (key.StartsWith("Temp", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any value not starting with F counts as Celsius, so an unreadable scale
                        // keeps the Celsius default.
                        gatewayCelsius = !value.StartsWith("F", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
        }

        /// <summary>Props reply - one line per unit.</summary>
        private void OnProps(bool done, List<string> reply)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.OnProps Success={0} Count={1}", done, reply.Count));
            if (!done)
            {
                return;
            }
            // Held over the whole reply so ParseStatus never sees a partial props set while
            // creating units.
            lock (units)
            {
                foreach (string line in reply)
                {
                    CoolMasterProps unitProps = CoolMasterProps.Parse(line);
                    if (unitProps != null)
                    {
                        props[unitProps.UID] = unitProps;
                    }
                }
            }
        }

        /// <summary>
        /// Status reply - adopt the gateway scale, create new units, update known ones and report faults.
        /// While priming, a failed reply schedules a retry and a good one finishes the chain.
        /// </summary>
        private void ParseStatus(bool done, List<string> reply, bool priming)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.ParseStatus Success={0} Count={1} priming={2}", done, reply.Count, priming));
            try
            {
                // Cleared first so a failed or throwing poll never blocks later polls.
                isPolling = false;
                if (!done)
                {
                    poller?.Failed();
                    // Only an error line switches to GL; a plain timeout keeps LL. The switch is
                    // one-way until the next link.
                    if (statusCommand == "LL" && reply.Any(IsError))
                    {
                        statusCommand = "GL";
                        if (priming)
                        {
                            // While priming, the fallback is tried at once instead of waiting for
                            // the retry timer.
                            Queue(statusCommand, OnFallbackStatus);
                            return;
                        }
                    }
                    if (priming)
                    {
                        ScheduleRetry();
                    }
                    return;
                }
                poller?.Succeeded();

                CoolMasterStatus status;
                CoolMasterUnit unit;
                List<CoolMasterUnit> added = new List<CoolMasterUnit>();
                bool isNew, isChanged;
                foreach (string line in reply)
                {
                    status = CoolMasterStatus.Parse(line);
                    if (status != null)
                    {
                        // The last parsed line sets the gateway scale, so a mixed reply leaves the
                        // scale of its final unit.
                        gatewayCelsius = status.isCelsius;     // verify / adopt
                        lock (units)
                        {
                            // Only the lookup and insert are locked; handleStatus runs outside so
                            // the lock is not held across unit callbacks.
                            isNew = !units.TryGetValue(status.UID, out unit);
                            if (isNew)
                            {
                                // Props IDs carry the line prefix that status IDs lack.
                                props.TryGetValue("L" + status.UID, out CoolMasterProps unitProps);
                                unit = new CoolMasterUnit(this, status.UID, unitProps);
                                unit.onConsole = onConsole;
                                unit.onException = onException;
                                units[status.UID] = unit;
                            }
                        }
                        string failure = unit.failureCode;
                        isChanged = unit.handleStatus(status);
                        // A new unit is not announced as updated; it is reported by OnAdded once
                        // its name query has run.
                        if (isNew)
                            added.Add(unit);
                        else if (isChanged && unit.isInitialized)
                            onUpdate?.Invoke(unit);
                        // A fault is reported once per distinct code and only when the status
                        // changed, so repeated polls with the same fault stay silent.
                        if (isChanged && status.Failure != "none" && status.Failure != failure)
                            onError?.Invoke("Unit " + unit.ID + " FAIL=" + status.Failure);
                    }
                }
                foreach (CoolMasterUnit discovered in added)
                {
                    Queue("LL_" + discovered.ID + "_LOUVER", (ok, louver) => discovered.handleStatusLouvers(ok, louver.FirstOrDefault()));
                    // Announcement waits for the name query's reply, whatever its outcome; the
                    // reply lines are not read here.
                    Queue("LL_" + discovered.ID + "_NAME", (ok, name) => OnAdded(discovered));
                }
                if (priming)
                {
                    // A null command runs after the name queries queued above, so onEnd fires only
                    // once every new unit has been announced.
                    Queue(null, OnPrimed);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCoolMaster.ParseStatus", e);
            }
        }

        /// <summary>A new unit is ready - announce it.</summary>
        private void OnAdded(CoolMasterUnit unit)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.OnAdded unit={0}", unit));
            // Set before onAdd so listeners reacting to the add already see later changes reported
            // as updates.
            unit.isInitialized = true;
            onAdd?.Invoke(unit);
        }

        /// <summary>Retry the priming chain after a failure.</summary>
        private void ScheduleRetry()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.ScheduleRetry");
            // Cleared so OnRetry or the poll tick can start a fresh chain.
            isCurating = false;
            retryTimer?.Dispose();
            // Replacing the timer cancels a retry already pending, so only one retry is ever
            // scheduled.
            retryTimer = new SOLNOTECTimer(OnRetry, cRetrySeconds, false, false);
        }

        #endregion Discovery / curation

        #region Polling

        /// <summary>Kick a status poll now.</summary>
        public void Refresh()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.Refresh");
            poller?.PollNow();
        }

        /// <summary>Ask the status of one unit.</summary>
        public void Refresh(string uid)
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.Refresh uid=" + uid);
            Queue(statusCommand + "_" + uid, OnRefreshStatus);
        }

        /// <summary>
        /// Poll tick - primes while not yet discovered, otherwise asks the status of all units.
        /// </summary>
        private void OnPoll()
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.OnPoll isPolling={0} isDiscovered={1}", isPolling, isDiscovered));
            if (!isDiscovered)
            {
                if (!isCurating)
                {
                    // Over TCP, priming waits for a live connection; serial counts as always
                    // connected.
                    if (isSerial || (tcp?.isConnected ?? false))
                    {
                        Prime();
                    }
                }
                return;
            }
            // Skips a tick while the previous poll's reply is outstanding, so slow replies do not
            // stack polls in the queue.
            if (isPolling)
            {
                return;
            }
            isPolling = true;
            Queue(statusCommand, OnPollStatus);
        }

        #endregion Polling

        #region Refresh

        /// <summary>
        /// Coalesce a status refresh for one unit - re-arms on every call, so a burst of commands
        /// settles into a single refresh after the last one.
        /// </summary>
        internal void QueueRefresh(string uid)
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.QueueRefresh uid=" + uid);
            lock (units)
                refreshUids.Add(uid);
            // Disposing and recreating restarts the 3-second window: commands at 0s, 2s and 4s
            // give a single refresh at 7s.
            refreshTimer?.Dispose();
            refreshTimer = new SOLNOTECTimer(OnRefreshElapsed, cRefreshSeconds, false, false);
        }

        /// <summary>Mark every unit available or unavailable, reporting the changed ones.</summary>
        private void SetAvailable(bool available)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCoolMaster.SetAvailable available={0}", available));
            // Works on a copy, so no lock is held while onUpdate runs.
            foreach (CoolMasterUnit unit in Devices.Cast<CoolMasterUnit>())
            {
                if (unit.isAvailable != available)
                {
                    unit.isAvailable = available;
                    // Units not yet announced change silently; they are first reported with their
                    // current state by onAdd.
                    if (unit.isInitialized)
                    {
                        onUpdate?.Invoke(unit);
                    }
                }
            }
        }

        #endregion Refresh

        #region Macros

        /// <summary>Turn all units on.</summary>
        public void AllOn()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.AllOn");
            // No unit is named, so no per-unit refresh; the full poll below picks up every unit.
            Command("LL_ALL_ON", null);
            poller?.PollNow();
        }

        /// <summary>Turn all units off.</summary>
        public void AllOff()
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.AllOff");
            Command("LL_ALL_OFF", null);
            poller?.PollNow();
        }

        /// <summary>Queue a command and, when a unit is named, coalesce a refresh of it.</summary>
        internal void Command(string command, string uid)
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.Command command=" + command);
            // The reply only goes to the console; the named unit's state is refreshed by the
            // coalesced status query.
            Queue(command, (done, reply) => onConsole?.Invoke("SOLNOTECCoolMaster.Command " + command + " Success=" + done));
            if (uid != null)
            {
                QueueRefresh(uid);
            }
        }

        #endregion Macros

        #region Locales

        /// <summary>
        /// Convert the caller's temperature to the gateway's scale.
        /// </summary>
        internal string ToToggled(double stored)
        {
            double converted = stored;
            // Caller C, gateway F: 22.0 is sent as 71.6.
            if (isCelsius && !gatewayCelsius)        // caller is C, gateway is F
                converted = (stored * 9 / 5) + 32;
            // Caller F, gateway C: 72.0 is sent as 22.2.
            if (!isCelsius && gatewayCelsius)        // caller is F, gateway is C
                converted = ((stored - 32) * 5) / 9;
            // Invariant culture keeps a '.' decimal point whatever the controller's locale.
            return Math.Round(converted, 1).ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert a read-back value to the caller's scale.
        /// </summary>
        internal double ToUOM(double reading, bool readingCelsius)
        {
            // Example: 71.6F read back for a Celsius caller gives 22.0.
            if (isCelsius && !readingCelsius)
                return Math.Round(((reading - 32) * 5) / 9, 1);   // F to C
            // Example: 22.0C read back for a Fahrenheit caller gives 71.6.
            if (!isCelsius && readingCelsius)
                return Math.Round((reading * 9 / 5) + 32, 1);    // C to F
            return reading;
        }

        #endregion Locales

        #region Commands

        /// <summary>Queue the command; the action receives success and the reply lines. A null command only echoes.</summary>
        internal void Queue(string data, Action<bool, List<string>> action)
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.Queue data=" + data);
            try
            {
                // Commands queued while unlinked are dropped and their action is never called.
                if (!isLinked || queue == null)
                    return;
                queue.TryEnqueue(new PendingCommand { Sent = data, Completed = action });
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCoolMaster.Queue", e);
            }
        }

        /// <summary>
        /// (Queue-worker) Perform the command, waiting for the "OK"/error reply or time-out.
        /// </summary>
        private void OnCommand(PendingCommand item)
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.OnCommand data=" + item.Sent);
            try
            {
                // A null command is never sent; its action runs in queue order, marking that all
                // earlier commands have finished.
                if (item.Sent == null)  // Echo Reply
                {
                    item.Completed?.Invoke(true, item.Reply);
                    return;
                }
                lock (pendingLock)
                {
                    // Reset inside the lock clears a stale signal from a previous command or from
                    // UnLink.
                    pending = item;        // claim BEFORE send so the reply cannot arrive first
                    replied.Reset();
                }
                // A failed send skips the wait and counts as a timeout.
                bool got = Transmit(item.Sent + "\r\n") && replied.WaitOne(replyMs);
                lock (pendingLock)
                {
                    pending = null;
                }
                if (!got)
                {
                    onConsole?.Invoke("SOLNOTECCoolMaster: timeout waiting on " + item.Sent);
                    // Units go unavailable exactly on the third consecutive timeout; further
                    // timeouts do not report again.
                    if (++timeouts == cFailures)
                        SetAvailable(false);
                }
                else if (timeouts > 0)
                {
                    // Units are marked available again only if they were marked unavailable; fewer
                    // timeouts just reset the count.
                    if (timeouts >= cFailures)
                        SetAvailable(true);    // the gateway answered - it is back
                    timeouts = 0;
                }
                // Success needs both a reply and an OK line; an error line gives false with the
                // lines collected so far.
                item.Completed?.Invoke(got && item.Ok, item.Reply);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCoolMaster.OnCommand", e);
            }
        }

        /// <summary>Send a fully-built command line - via the IP link, or (serial) through onSend.</summary>
        private bool Transmit(string line)
        {
            if (isSerial)
            {
                if (onSend == null)
                    return false;
                onSend(line);
                return true;
            }
            // Without a TCP transport the send fails, which OnCommand treats as a timeout.
            return tcp != null && tcp.TxSend(line);
        }

        /// <summary>
        /// Feed a chunk of gateway text; complete lines end with "\n".
        /// </summary>
        public void Received(string data)
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.Received resp=" + data?.Replace("\r", "\\r").Replace("\n", "\\n"));
            if (String.IsNullOrEmpty(data))
            {
                return;
            }
            List<string> lines = new List<string>();
            lock (lineBuffer)
            {
                lineBuffer.Append(data);
                string whole = lineBuffer.ToString();
                // Text after the last newline stays buffered until the next chunk completes it.
                int lastIndex = whole.LastIndexOf('\n');
                if (lastIndex < 0)      // no complete line yet
                    return;
                lines.AddRange(whole.Substring(0, lastIndex).Split('\n'));
                lineBuffer.Remove(0, lastIndex + 1);
            }
            foreach (string line in lines)
            {
                // A leading '>' prompt and CR are stripped, so "> OK\r" compares as "OK".
                ProcessLine(line.Trim().TrimStart(new char[] { '>' }).Trim());
            }
        }

        /// <summary>Route one gateway line to the waiting command.</summary>
        private void ProcessLine(string line)
        {
            if (line.Length == 0)
                return;
            onConsole?.Invoke("SOLNOTECCoolMaster.ProcessLine line=" + line);
            lock (pendingLock)
            {
                PendingCommand item = pending;
                // Lines arriving when no command waits are dropped, including late replies to a
                // timed-out command.
                if (item == null)
                    return;
                if (line == item.Sent)
                    return;           // echo of the command
                // Any line starting with OK ends the wait; lines arriving after it go to the next
                // command, if one is waiting.
                if (line.StartsWith("OK", StringComparison.Ordinal))
                {
                    item.Ok = true;
                    replied.Set();
                    return;
                }
                item.Reply.Add(line);
                // The error line is kept in Reply so ParseStatus can spot the LL rejection.
                if (IsError(line))
                {
                    replied.Set();
                }
            }
        }

        /// <summary>True when the line reports a failed command.</summary>
        private static bool IsError(string line)
        {
            // Matches anywhere in the line, ignoring case, so a status line holding one of these
            // words also ends the command as failed.
            return line.StartsWith("ERR_", StringComparison.OrdinalIgnoreCase) || cErrors.Any(error => line.IndexOf(error, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        #endregion Commands

        #region Events

        /// <summary>Link refused the address.</summary>
        private void OnInvalidAddress(Exception e)
        {
            onConsole?.Invoke("SOLNOTECCoolMaster.OnInvalidAddress: " + e.Message);
            onInvalidIP?.Invoke();
        }

        private void OnRx(byte[] data)
        {
            Received(Encoding.ASCII.GetString(data));
        }

        /// <summary>Heartbeat tick - poll now.</summary>
        private void OnHeartbeat()
        {
            // Each heartbeat doubles as a status poll; OnPoll skips it if a poll is already
            // outstanding.
            poller?.PollNow();
        }

        /// <summary>Status reply of the priming chain.</summary>
        private void OnPrimeStatus(bool done, List<string> reply)
        {
            ParseStatus(done, reply, true);
        }

        /// <summary>Status reply of the priming chain with the fallback status command.</summary>
        private void OnFallbackStatus(bool done, List<string> reply)
        {
            ParseStatus(done, reply, true);
        }

        /// <summary>Priming chain completed.</summary>
        private void OnPrimed(bool done, List<string> reply)
        {
            // Runs even if the reply was not done; the echo command always passes true.
            isCurating = false;
            isDiscovered = true;
            onEnd?.Invoke();
        }

        /// <summary>Retry-window expiry - prime again while still undiscovered.</summary>
        private void OnRetry()
        {
            // A retry that fires after UnLink or after discovery does nothing.
            if (isLinked && !isDiscovered)
            {
                if (isSerial || (tcp?.isConnected ?? false))
                {
                    Prime();
                }
            }
        }

        /// <summary>Status reply of a single-unit refresh.</summary>
        private void OnRefreshStatus(bool done, List<string> reply)
        {
            ParseStatus(done, reply, false);
        }

        /// <summary>Status reply of a poll.</summary>
        private void OnPollStatus(bool done, List<string> reply)
        {
            ParseStatus(done, reply, false);
        }

        /// <summary>Coalescing-window expiry - one refresh per accumulated unit.</summary>
        private void OnRefreshElapsed()
        {
            List<string> uids;
            lock (units)
            {
                // Copied and cleared under the lock so units added during the refresh go to the
                // next window.
                uids = refreshUids.ToList();
                refreshUids.Clear();
            }
            foreach (string uid in uids)
                Refresh(uid);
        }

        #endregion Events
    }
}
