// The host's part, for trying the driver by hand: creates Platform, applies its "Network" step from
// the command line (address port C|F), prints what the platform hands the host, and sends typed
// climate commands to a paired device by ID.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.SDK.CoolMaster.Platform;
using SOLNOTEC.SDK.Platform;

class Program
{
    const string cUsage = "commands: list | mode|power|temp|fan|swing <id> <value> | filter|sync <id> | quit";

    static void Main(string[] args)
    {
        // Written by the Paired callback and read by the command loop, keyed by device ID, so a
        // device paired again replaces its entry.
        var paired = new ConcurrentDictionary<string, CPLLCSDKPairedHVAC>();
        // Callbacks the platform uses to reach the host. Updated uses the indexer on paired, so it
        // relies on Paired having come first for that ID and throws KeyNotFoundException
        // otherwise.
        var resources = new DriverImplementationResources
        {
            Console = text => Console.WriteLine("console: " + text),
            Error = text => Console.WriteLine("error: " + text),
            Paired = (id, device, category) =>
            {
                // The cast throws InvalidCastException if the platform pairs anything that is not
                // a CPLLCSDKPairedHVAC.
                var hvac = paired[id] = (CPLLCSDKPairedHVAC)device;
                Console.WriteLine($"paired {category}: {hvac}");
                Console.WriteLine($"  modes: {string.Join(",", hvac.Device.modes.Keys)} fans: {string.Join(",", hvac.Device.fanModes.Keys)} swings: {string.Join(",", hvac.Device.swingModes.Keys)}");
            },
            Updated = id => Console.WriteLine("changed: " + paired[id])
        };
        // Disposed when Main returns, after quit or at end of input.
        using var platform = new Platform(new DriverControllerCreationArgs(), resources);
        var values = new Dictionary<string, DriverEntityValue?>
        {
            [CPLLCIO.cAddress] = new DriverEntityValue(args.Length > 0 ? args[0] : "127.0.0.1"),
            [CPLLCIO.cPort] = new DriverEntityValue(args.Length > 1 ? args[1] : "10102"),
            [CPLLCIO.cCelsius] = new DriverEntityValue(args.Length < 3 || !args[2].StartsWith("F", StringComparison.OrdinalIgnoreCase))
        };
        var errors = platform.ConfigurationController.ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction.UpdateValues, "Network", values);
        // A null result means no errors.
        foreach (var error in errors ?? new())
            Console.WriteLine($"configuration error: {error.Key}: {error.Value}");
        Console.WriteLine(cUsage);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces are skipped, and command words are matched case-sensitively.
            string[] t = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (t.Length == 0)
                continue;
            if (t[0] == "quit")
                break;
            if (t[0] == "list")
            {
                foreach (var hvac in paired.Values)
                    Console.WriteLine(hvac);
                continue;
            }
            // Every command except list and quit needs the ID of a paired device as its second
            // word.
            if (t.Length < 2 || !paired.TryGetValue(t[1], out var device))
            {
                Console.WriteLine(cUsage);
                continue;
            }
            // A missing value becomes empty, so "power 3" turns device 3 off, because only exactly
            // "on" means on.
            string value = t.Length > 2 ? t[2] : string.Empty;
            switch (t[0])
            {
                case "mode": device.setMode(value); break;
                case "power": device.setPower(value == "on"); break;
                case "temp":
                    // Invariant culture makes "21.5" parse on any machine, while "21,5" fails and
                    // prints the usage.
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double setPoint))
                        device.setSetPoint(setPoint);
                    else
                        Console.WriteLine(cUsage);
                    break;
                case "fan": device.setFan(value); break;
                case "swing": device.setSwing(value); break;
                case "filter": device.resetFilter(); break;
                case "sync": device.sync(); break;
                default: Console.WriteLine(cUsage); break;
            }
        }
    }
}
