// Stand-in for the CoolMaster gateway device: a small TCP server on 127.0.0.1 that answers the lines
// the driver sends from a units file and changes its units as the commands say, so the next status
// shows the change. Every line received is written to its console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GatewayStandIn
{
    public class Unit
    {
        public string Id, Name, Props, Speed, Mode, Failure, Louver = "none";
        public bool On, Filter;
        public double Set, Room;
        public char Scale;

        public string Status()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2:0.0}{3} {4:0.0}{3} {5} {6} {7} {8}",
                Id, On ? "ON" : "OFF", Set, Scale, Room, Speed, Mode, Failure, Filter ? 1 : 0);
        }
    }

    public class Gateway
    {
        private static readonly Regex cUnitId = new Regex(@"^[0-9]+\.[0-9]+$");
        private static readonly string[] cModes = { "cool", "heat", "auto", "dry", "fan" };
        private static readonly Dictionary<string, string> cSpeeds = new Dictionary<string, string>
        {
            { "7", "Auto" }, { "6", "High" }, { "5", "Med" }, { "4", "Low" }, { "3", "Quiet" }, { "1", "Silent" }
        };
        private static readonly string[] cUnitCommands = { "STATUS", "NAME", "LOUVER", "set_unit_on", "set_unit_off", "set_ac_temp",
                                                           "set_ac_speed", "set_ac_louver", "reset_filter" };

        public readonly List<string> Identity = new List<string>();
        public readonly Dictionary<string, Unit> Units = new Dictionary<string, Unit>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public int Port { get; private set; }

        public static Gateway Load(string path)
        {
            Gateway gateway = new Gateway();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                string[] t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.Contains('|'))
                {
                    string[] fields = line.Split('|');
                    Unit unit = gateway.unit(fields[0].Trim().Substring(1));
                    unit.Name = fields[1].Trim();
                    unit.Props = line;
                }
                else if (t[0] == "louver")
                    gateway.unit(t[1]).Louver = t[2];
                else if (cUnitId.IsMatch(t[0]))
                {
                    Unit unit = gateway.unit(t[0]);
                    unit.On = t[1] == "ON";
                    unit.Scale = t[2][t[2].Length - 1];
                    unit.Set = double.Parse(t[2].TrimEnd('C', 'F'), CultureInfo.InvariantCulture);
                    unit.Room = double.Parse(t[3].TrimEnd('C', 'F'), CultureInfo.InvariantCulture);
                    unit.Speed = t[4];
                    unit.Mode = t[5];
                    unit.Failure = t[6];
                    unit.Filter = t[7] == "1";
                }
                else
                    gateway.Identity.Add(line);
            }
            return gateway;
        }

        private Unit unit(string id)
        {
            if (!Units.TryGetValue(id, out Unit unit))
                Units[id] = unit = new Unit { Id = id, Name = id };
            return unit;
        }

        /// <summary>The reply to one command line, ending with OK or an error line.</summary>
        public string Answer(string line)
        {
            lock (this)
            {
                List<string> reply = new List<string>();
                string error = Execute(line.Trim(), reply);
                reply.Add(error ?? "OK");
                return string.Join("\r\n", reply) + "\r\n";
            }
        }

        private string Execute(string line, List<string> reply)
        {
            string[] t = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (t.Length == 0)
                return null;
            string verb = t[0], id = t.Length > 1 ? t[1] : null, value = t.Length > 2 ? t[2] : null;
            int slash = verb.IndexOf("://", StringComparison.Ordinal);
            if (slash > 0)
            {
                value = id;
                id = verb.Substring(slash + 3);
                verb = verb.Substring(0, slash);
            }
            switch (verb)
            {
                case "AB_0": reply.AddRange(Identity); return null;
                case "PROPS": reply.AddRange(Units.Values.Select(u => u.Props).Where(p => p != null)); return null;
                case "LL": case "GL": reply.AddRange(Units.Values.Select(u => u.Status())); return null;
                case "LL_ALL_ON": case "LL_ALL_OFF":
                    foreach (Unit each in Units.Values)
                        each.On = verb == "LL_ALL_ON";
                    return null;
            }
            if (verb.StartsWith("LL_") || verb.StartsWith("GL_"))
            {
                string[] parts = verb.Split('_');
                id = parts[1];
                verb = parts.Length > 2 ? parts[2] : "STATUS";
            }
            if (!cModes.Contains(verb) && !cUnitCommands.Contains(verb))
                return "Unknown Command";
            if (id == null || !Units.TryGetValue(id, out Unit unit))
                return "Unit Not Exist";
            double number = 0;
            if (verb == "set_ac_temp" && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return "Bad Parameter";
            switch (verb)
            {
                case "STATUS": reply.Add(unit.Status()); break;
                case "NAME": reply.Add(unit.Name); break;
                case "LOUVER": reply.Add(unit.Louver); break;
                case "set_unit_on": unit.On = true; break;
                case "set_unit_off": unit.On = false; break;
                case "set_ac_temp": unit.Set = number; break;
                case "set_ac_speed":
                    if (value == null)
                        return "Bad Format";
                    if (!cSpeeds.TryGetValue(value, out string speed))
                        return "Bad Parameter";
                    unit.Speed = speed;
                    break;
                case "set_ac_louver":
                    if (unit.Louver == "none")
                        return "Not Supported";
                    if (value == null)
                        return "Bad Format";
                    unit.Louver = value;
                    break;
                case "reset_filter": unit.Filter = false; break;
                default:
                    unit.Mode = verb;
                    break;
            }
            return null;
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
                clients.ForEach(c => c.Dispose());
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Console.WriteLine("< " + line);
                        byte[] answer = Encoding.ASCII.GetBytes(Answer(line));
                        client.GetStream().Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            client.Dispose();
        }

        /// <summary>Arguments: port [units file]; the units file beside the program by default.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 10102;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "units.txt");
            Gateway gateway = Load(file);
            gateway.Start(port);
            Console.WriteLine($"Gateway stand-in on 127.0.0.1:{gateway.Port} with {gateway.Units.Count} units from {file}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
