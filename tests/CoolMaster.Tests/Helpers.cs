/*
 * Shared test plumbing: a polling wait, startup of the local gateway from the shipped units file
 * or from edited lines of it, lookup of a driver's units by ID, and SerialLink. SerialLink passes
 * the driver's outgoing lines to a gateway and feeds the replies back as received text. Parallel
 * test runs are turned off for the assembly because the license tests create and delete flag files
 * in shared folders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GatewayStandIn;
using SOLNOTEC.Devices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoolMaster.Tests
{
    static class Helpers
    {
        public static readonly string UnitsFile = Path.Combine(AppContext.BaseDirectory, "units.txt");

        /// <summary>
        /// Polls every 50 ms until the condition holds or the time runs out, so the default 10
        /// seconds gives about 200 polls. The condition is then checked once more for the
        /// assertion, so one that turns true at the deadline still passes.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(50);
            Assert.True(condition(), "condition not met in time");
        }

        /// <summary>The gateway stand-in on a free loopback port, from the shipped units file or from changed lines of it.</summary>
        public static Gateway StartGateway(Func<string, string> change = null)
        {
            string file = UnitsFile;
            if (change != null)
            {
                // Each edited copy goes to a fresh temp file, so the shipped units file is never
                // changed. The change function maps each line on its own.
                file = Path.GetTempFileName();
                File.WriteAllLines(file, File.ReadAllLines(UnitsFile).Select(change));
            }
            Gateway gateway = Gateway.Load(file);
            // Port 0 lets the system pick a free port, which is read back through Gateway.Port.
            gateway.Start(0);
            return gateway;
        }

        public static Dictionary<string, CoolMasterUnit> Units(SOLNOTECCoolMaster driver)
        {
            // Cast throws if the driver holds a device of another type, and ToDictionary throws on
            // a duplicate ID.
            return driver.Devices.Cast<CoolMasterUnit>().ToDictionary(u => u.ID);
        }
    }

    /// <summary>A serial link to the gateway stand-in: each command is echoed, answered in two chunks behind a '>' prompt.</summary>
    class SerialLink
    {
        /// <summary>
        /// Each link loads its own gateway, so unit changes made in one test stay out of the
        /// others.
        /// </summary>
        public readonly Gateway Gateway = Gateway.Load(Helpers.UnitsFile);
        public readonly SOLNOTECCoolMaster Driver = new SOLNOTECCoolMaster();
        public readonly ConcurrentQueue<string> Sent = new ConcurrentQueue<string>();
        /// <summary>
        /// Volatile so that a change made by the test thread is seen by whichever thread calls
        /// onSend.
        /// </summary>
        public volatile bool Mute;
        public Func<string, string> Answer;

        public SerialLink()
        {
            Answer = Gateway.Answer;
            Driver.onSend = line =>
            {
                // The line is recorded before the Mute check, so tests can count commands that got
                // no reply.
                Sent.Enqueue(line.Trim());
                if (Mute)
                    return;
                string answer = Answer(line);
                // Echoes the command, then splits the reply at its midpoint with ">" before the
                // first half. For example, "OK\r\n" arrives as ">OK" and then "\r\n", so the
                // driver must join a reply across chunks.
                Driver.Received(line);
                Driver.Received(">" + answer.Substring(0, answer.Length / 2));
                Driver.Received(answer.Substring(answer.Length / 2));
            };
        }
    }
}
