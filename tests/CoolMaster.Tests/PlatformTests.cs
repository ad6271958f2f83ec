/*
 * Runs the driver through the host SDK's platform object as a host would. Host builds the platform
 * with callbacks that record paired devices, updates, errors and commits. Apply feeds the Network
 * step an address, a port and a scale. The tests then check pairing against the local gateway,
 * commands in both directions, Fahrenheit conversion, and how empty or bad settings are handled.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.SDK.CoolMaster.Platform;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace CoolMaster.Tests
{
    /// <summary>The host's side: creates the platform and applies its "Network" step.</summary>
    class Host
    {
        /// <summary>
        /// Keyed by unit id. The cast throws if a paired device is not the HVAC type.
        /// </summary>
        public readonly ConcurrentDictionary<string, CPLLCSDKPairedHVAC> Paired = new ConcurrentDictionary<string, CPLLCSDKPairedHVAC>();
        public readonly ConcurrentQueue<string> Updated = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();
        /// <summary>
        /// Counts commit callbacks. The tests read this count as whether a configuration was
        /// accepted.
        /// </summary>
        public int Committed;
        public readonly Platform Platform;

        public Host()
        {
            Platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources
            {
                Paired = (id, device, category) => Paired[id] = (CPLLCSDKPairedHVAC)device,
                Updated = Updated.Enqueue,
                Error = Errors.Enqueue,
                Committed = () => Committed++
            });
        }

        /// <summary>
        /// The port is an object so that tests can pass an int or a string. The result is null when
        /// the step is accepted, and otherwise an error collection keyed by field.
        /// </summary>
        public object Apply(string address, object port, bool celsius)
        {
            return Platform.ConfigurationController.ApplyConfigurationItems(
                DataDrivenConfigurationController.ApplyConfigurationAction.UpdateValues, "Network",
                new Dictionary<string, DriverEntityValue?>
                {
                    [CPLLCIO.cAddress] = new DriverEntityValue(address),
                    [CPLLCIO.cPort] = new DriverEntityValue(port),
                    [CPLLCIO.cCelsius] = new DriverEntityValue(celsius)
                });
        }
    }

    public class PlatformTests
    {
        [Fact]
        public void The_network_step_links_and_pairs_every_unit_with_its_name()
        {
            var gateway = Helpers.StartGateway();
            var host = new Host();
            Assert.Null(host.Apply("127.0.0.1", gateway.Port, true));

            Helpers.Until(() => host.Paired.Count == 3);
            // Sorted before comparing because the paired dictionary's order is not fixed.
            Assert.Equal(new[] { "Bedroom", "Living Room", "Office" }, host.Paired.Values.Select(p => p.Device.Name).OrderBy(n => n));
            Assert.All(host.Paired.Values, p => Assert.Equal("climate", p.UxCategory));
            host.Platform.Dispose();
            gateway.Stop();
        }

        [Fact]
        public void Host_commands_reach_the_gateway_and_come_back_as_updates()
        {
            var gateway = Helpers.StartGateway();
            var host = new Host();
            // Passing the port as a string is expected to work the same as an int.
            host.Apply("127.0.0.1", gateway.Port.ToString(), true);
            Helpers.Until(() => host.Paired.Count == 3);
            var paired = host.Paired["1.03"];

            paired.setMode("Heat");
            paired.setSetPoint(23.5);
            paired.setFan("High");
            paired.resetFilter();
            var unit = gateway.Units["1.03"];
            // Filter is reset by the last of the four commands. Waiting on it relies on the
            // commands arriving in order, so the earlier ones have landed too.
            Helpers.Until(() => !unit.Filter);
            Assert.Equal((true, "heat", 23.5, "High"), (unit.On, unit.Mode, unit.Set, unit.Speed));
            Helpers.Until(() => host.Updated.Contains("1.03") && paired.ToString().Contains("Mode:Heat;Room:20.4;Heat:23.5"));
            Assert.Contains("Filter:No", paired.ToString());

            paired.setPower(false);
            Helpers.Until(() => !unit.On);
            // Changing the room directly on the gateway means only the sync can carry the new
            // value back to the paired device.
            unit.Room = 19;
            paired.sync();
            Helpers.Until(() => paired.Device.currentTemp == 19);
            host.Platform.Dispose();
            gateway.Stop();
        }

        [Fact]
        public void A_fahrenheit_configuration_converts_set_points_both_ways()
        {
            var gateway = Helpers.StartGateway();
            var host = new Host();
            // Passing false selects Fahrenheit, so 1.01's 23.5C room and 22.0C set point are
            // expected as 23.5*9/5+32 = 74.3 and 22*9/5+32 = 71.6.
            host.Apply("127.0.0.1", gateway.Port, false);
            Helpers.Until(() => host.Paired.Count == 3);
            var paired = host.Paired["1.01"];
            Assert.Equal((74.3, 71.6), (paired.Device.currentTemp, paired.Device.auto.value));

            paired.setSetPoint(72);
            // 72F is (72-32)*5/9 = 22.22C, and it is expected to reach the gateway rounded to
            // 22.2.
            Helpers.Until(() => gateway.Units["1.01"].Set == 22.2);
            host.Platform.Dispose();
            gateway.Stop();
        }

        [Fact]
        public void An_empty_address_links_nothing_and_a_bad_one_reports_invalidIPAddress()
        {
            var host = new Host();
            // A blank address is accepted without linking, committing or reporting an error.
            Assert.Null(host.Apply("  ", 0, true));
            Assert.Equal(0, host.Committed);
            Assert.Empty(host.Errors);

            // A port that is not a number is rejected with errors and nothing is committed.
            Assert.NotNull(host.Apply("127.0.0.1", "port", true));
            Assert.Equal(0, host.Committed);

            // An unparsable address is still committed. Its error is expected to arrive later,
            // beginning with invalidIPAddress.
            host.Apply("not an address", 0, true);
            Assert.Equal(1, host.Committed);
            Helpers.Until(() => host.Errors.Any(e => e.StartsWith("invalidIPAddress")));
            host.Platform.Dispose();
        }
    }
}
