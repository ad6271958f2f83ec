/*
 * Runs the device driver against the local test gateway, either over TCP or through SerialLink,
 * and checks what it does in each case. The checks cover discovery, command delivery, refresh
 * coalescing, error lines, reply timeouts, fault reporting, scale conversion, heartbeats and
 * reconnection. Each test builds its own gateway or link, so state changed in one test never
 * reaches the next. Asynchronous effects are mostly awaited with Helpers.Until, and a fixed sleep
 * is used only where the test must prove that something did not happen.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.Support;
using Xunit;

namespace CoolMaster.Tests
{
    public class DriverTests
    {
        [Fact]
        public void Discovery_over_tcp_names_units_and_offers_their_modes_fans_and_louvers()
        {
            // Only the L1.03 line is edited, so its speed list becomes l,m,h,q. Every other line
            // of the units file passes through unchanged.
            var gateway = Helpers.StartGateway(l => l.StartsWith("L1.03") ? l.Replace("low,med,high", "l,m,h,q") : l);
            using var driver = new SOLNOTECCoolMaster();
            var added = new ConcurrentQueue<SOLNOTECBaseDevice>();
            // Records each device in the order onAdd reports it, so the names assertion below
            // fixes both which units are added and their order.
            driver.onAdd = added.Enqueue;
            driver.Link("127.0.0.1", gateway.Port, true);

            Helpers.Until(() => driver.isDiscovered);
            Assert.Equal(new[] { "Living Room", "Bedroom", "Office" }, added.Select(d => d.Name));
            var units = Helpers.Units(driver);
            // Off is expected first in every unit's mode list, ahead of the modes the gateway
            // lists for that unit.
            Assert.Equal(new[] { "Off", "Cool", "Heat", "Auto", "Dry", "Fan" }, units["1.01"].modes.Keys);
            Assert.Equal(new[] { "Off", "Cool", "Dry", "Fan" }, units["1.02"].modes.Keys);
            Assert.Equal(new[] { "Auto", "High", "Low" }, units["1.02"].fanModes.Keys);
            // The single letters l,m,h,q are expected back as full names in a fixed order. So fan
            // modes are read from each unit's own properties line, not from a shared list.
            Assert.Equal(new[] { "High", "Med", "Low", "Quiet" }, units["1.03"].fanModes.Keys);
            Assert.Equal("Off", units["1.01"].currentMode);
            Assert.Equal("Dry", units["1.02"].currentMode);
            // A unit's Louver stays "none" unless the units file has a louver line for it. Unit
            // 1.01 is expected to report a current swing and six swing modes, and 1.02 none.
            Assert.Equal("AUTO", units["1.01"].currentSwing);
            Assert.Equal(6, units["1.01"].swingModes.Count);
            Assert.Empty(units["1.02"].swingModes);
            gateway.Stop();
        }

        [Fact]
        public void Unit_commands_reach_the_gateway_and_one_coalesced_refresh_reports_them()
        {
            // SerialLink answers every command inside onSend from its own gateway, so no socket is
            // involved, and every sent line is recorded in Sent.
            var link = new SerialLink();
            var updates = new ConcurrentQueue<string>();
            link.Driver.onUpdate = d => updates.Enqueue(d.ToString());
            link.Driver.LinkSerial(true);
            Helpers.Until(() => link.Driver.isDiscovered);
            var unit = Helpers.Units(link.Driver)["1.01"];

            unit.sendModeCommand("Heat");
            unit.setCoolTemp(25.5);
            unit.sendFanCommand("High");
            unit.sendSwingCommand("SWING");
            var gatewayUnit = link.Gateway.Units["1.01"];
            // The test relies on the four commands reaching the gateway in order. Once the louver
            // shows 6, which is the value the SWING command is expected to send, the earlier
            // commands have landed too.
            Helpers.Until(() => gatewayUnit.Louver == "6");
            // Unit 1.01 starts in Off, so sendModeCommand is expected to switch the unit on as
            // well as set its mode.
            Assert.True(gatewayUnit.On);
            Assert.Equal(("heat", 25.5, "High"), (gatewayUnit.Mode, gatewayUnit.Set, gatewayUnit.Speed));

            Helpers.Until(() => link.Sent.Contains("LL_1.01"));
            // The half-second wait gives any duplicate refresh time to be sent. Assert.Single then
            // proves that the four commands produced only one LL_1.01.
            System.Threading.Thread.Sleep(500);
            Assert.Single(link.Sent, "LL_1.01");
            Assert.Contains(updates, u => u.Contains("Mode:Heat") && u.Contains("Auto:25.5") && u.Contains("Fan:High"));
            link.Driver.UnLink();
        }

        [Fact]
        public void AllOn_and_AllOff_switch_every_unit()
        {
            var link = new SerialLink();
            link.Driver.LinkSerial(true);
            Helpers.Until(() => link.Driver.isDiscovered);
            var units = Helpers.Units(link.Driver).Values;

            link.Driver.AllOn();
            Helpers.Until(() => units.All(u => u.isOn));
            link.Driver.AllOff();
            Helpers.Until(() => units.All(u => !u.isOn && u.currentMode == "Off"));
            link.Driver.UnLink();
        }

        [Fact]
        public void An_error_line_ends_a_serial_command_at_once()
        {
            var link = new SerialLink();
            // With a one-minute reply limit, the 5-second wait below can only pass if the Unit Not
            // Exist line for 1.03 ends that command at once. Otherwise the 1.02 sync would queue
            // behind it.
            link.Driver.replyMs = 60000;
            link.Driver.LinkSerial(true);
            Helpers.Until(() => link.Driver.isDiscovered);
            var units = Helpers.Units(link.Driver);

            // Removing 1.03 from the gateway makes any command for it answer "Unit Not Exist"
            // instead of OK.
            link.Gateway.Units.Remove("1.03");
            units["1.03"].setPower(true);
            link.Gateway.Units["1.02"].Mode = "fan";
            units["1.02"].sync();
            Helpers.Until(() => units["1.02"].currentMode == "Fan", 5);
            link.Driver.UnLink();
        }

        [Fact]
        public void A_gateway_that_rejects_LL_is_discovered_and_refreshed_with_GL()
        {
            var link = new SerialLink();
            // Only a bare LL gets "Unknown Command". LL_ forms and every other line still go to
            // the gateway.
            link.Answer = line => line.Trim() == "LL" ? "Unknown Command\r\n" : link.Gateway.Answer(line);
            link.Driver.LinkSerial(true);
            Helpers.Until(() => link.Driver.isDiscovered);
            // Three devices despite the rejected LL means discovery is expected to fall back to
            // listing with GL.
            Assert.Equal(3, link.Driver.Devices.Count());

            link.Driver.Refresh("1.02");
            // After the fallback, a single-unit refresh is expected to use the GL_ form too.
            Helpers.Until(() => link.Sent.Contains("GL_1.02"));
        }

        [Fact]
        public void Three_reply_timeouts_mark_units_unavailable_and_the_next_reply_available()
        {
            var link = new SerialLink();
            // Sets a 200 ms reply limit. The 500 ms sleep below lets both unanswered LL_1.01
            // commands time out before the availability check.
            link.Driver.replyMs = 200;
            var updates = new ConcurrentQueue<SOLNOTECBaseDevice>();
            link.Driver.onUpdate = updates.Enqueue;
            link.Driver.LinkSerial(true);
            Helpers.Until(() => link.Driver.isDiscovered);
            var units = Helpers.Units(link.Driver).Values;

            // While muted, onSend still records the line in Sent but delivers no reply, so every
            // command times out.
            link.Mute = true;
            units.First().sync();
            units.First().sync();
            Helpers.Until(() => link.Sent.Count(s => s == "LL_1.01") == 2);
            System.Threading.Thread.Sleep(500);
            Assert.All(units, u => Assert.True(u.isAvailable));
            // The third timeout is expected to mark all three units unavailable, with one update
            // for each unit. Two timeouts alone changed nothing.
            units.First().sync();
            Helpers.Until(() => units.All(u => !u.isAvailable));
            Assert.Equal(3, updates.Count);

            link.Mute = false;
            // The first answered reply after unmuting is expected to make every unit available
            // again.
            units.First().sync();
            Helpers.Until(() => units.All(u => u.isAvailable));
            link.Driver.UnLink();
        }

        [Fact]
        public void A_new_fault_code_is_reported_once()
        {
            var link = new SerialLink();
            var errors = new ConcurrentQueue<string>();
            link.Driver.onError = errors.Enqueue;
            link.Driver.LinkSerial(true);
            Helpers.Until(() => link.Driver.isDiscovered);
            var unit = Helpers.Units(link.Driver)["1.02"];

            link.Gateway.Units["1.02"].Failure = "E3";
            unit.sync();
            Helpers.Until(() => unit.failureCode == "E3");
            link.Gateway.Units["1.02"].Room = 27;
            unit.sync();
            Helpers.Until(() => unit.currentTemp == 27);
            // Both statuses after the change carry E3, yet exactly one error is expected. A fault
            // code is reported only when it changes.
            Assert.Equal(new[] { "Unit 1.02 FAIL=E3" }, errors);
            link.Driver.UnLink();
        }

        [Fact]
        public void A_fahrenheit_gateway_converts_for_a_celsius_caller()
        {
            // Turns the Temp: C identity line into Temp: F. Each d.dC temperature is rewritten in
            // Fahrenheit, for example 22.0C becomes 22*9/5+32 = 71.6F and 23.5C becomes 74.3F.
            var gateway = Helpers.StartGateway(line => line == "Temp: C" ? "Temp: F" : Regex.Replace(line, @"(\d+\.\d)C\b",
                m => (double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * 9 / 5 + 32).ToString("0.0", CultureInfo.InvariantCulture) + "F"));
            using var driver = new SOLNOTECCoolMaster();
            driver.Link("127.0.0.1", gateway.Port, true);
            Helpers.Until(() => driver.isDiscovered);
            var unit = Helpers.Units(driver)["1.01"];
            // The driver was linked for Celsius (true), so the Fahrenheit values read from the
            // gateway are expected back as 23.5 and 22.0.
            Assert.Equal((23.5, 22.0), (unit.currentTemp, unit.cool.value));

            unit.setCoolTemp(23);
            // A set point of 23 is expected to reach the gateway as 23*9/5+32 = 73.4.
            Helpers.Until(() => gateway.Units["1.01"].Set == 73.4);
            gateway.Stop();
        }

        [Fact]
        public void A_quiet_link_gets_a_heartbeat_and_is_dropped_and_relinked_when_nothing_answers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts the first connection but never reads or writes on it, so heartbeats go
            // unanswered. A second connect still completes through the listen backlog without
            // another accept.
            listener.BeginAcceptTcpClient(null, null);
            using var tcp = new SOLNOTECTcp { autoReconnect = true, heartbeatInterval = 1, heartbeatTimeout = 1 };
            int connected = 0, heartbeats = 0, dropped = 0;
            tcp.onConnected = () => connected++;
            tcp.onHeartbeat = () => heartbeats++;
            tcp.onDisconnected = () => dropped++;
            tcp.Link("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, true);

            // The expected sequence is one connect, one heartbeat when the link goes quiet, one
            // drop when nothing answers, then an automatic reconnect, so connected reaches 2.
            Helpers.Until(() => connected == 2, 15);
            Assert.Equal((1, 1), (heartbeats, dropped));
            listener.Stop();
        }

        [Fact]
        public void A_dropped_connection_marks_units_unavailable_until_the_driver_reconnects()
        {
            var gateway = Helpers.StartGateway();
            using var driver = new SOLNOTECCoolMaster();
            bool disconnected = false;
            // Captures whether every unit was already unavailable at the moment onDisconnected
            // fires, not at some later time.
            driver.onDisconnected = () => disconnected = Helpers.Units(driver).Values.All(u => !u.isAvailable);
            driver.Link("127.0.0.1", gateway.Port, true);
            Helpers.Until(() => driver.isDiscovered);

            // Stop disposes the open client sockets, so the driver sees its connection drop.
            gateway.Stop();
            Helpers.Until(() => disconnected);

            // A fresh gateway on the same port lets the driver's reconnect succeed. The 20-second
            // wait allows for its retry delay.
            var again = GatewayStandIn.Gateway.Load(Helpers.UnitsFile);
            again.Start(gateway.Port);
            Helpers.Until(() => Helpers.Units(driver).Values.All(u => u.isAvailable), 20);
            again.Stop();
        }
    }
}
