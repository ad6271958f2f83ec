/*
 * Checks licensing against real files under /user/licenses. This covers the grace period, wrong
 * keys, the debugging and testing flags, an unlicensed platform refusing to link, removal of the
 * entry file, and the entry-name rules. Flag keeps a file in place for the span of a using block,
 * so each test can switch a condition on around just the call it checks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.License;
using SOLNOTEC.SDK.CoolMaster.Platform;
using Xunit;

namespace CoolMaster.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The key is built from the platform's assembly, which supplies the product name and
        /// version seen in the entry file names below.
        /// </summary>
        static readonly Assembly Driver = typeof(Platform).Assembly;
        const string Licensed = "/user/licenses/licensed";
        const string WrongKey = "0123-4567-89AB-CDEF-0123-4567-89AB";

        /// <summary>A file that exists until disposed.</summary>
        sealed class Flag : IDisposable
        {
            readonly string path;
            /// <summary>
            /// Creates the folder if it is missing and writes an empty file, since only the file's
            /// presence matters.
            /// </summary>
            public Flag(string folder, string name) { Directory.CreateDirectory(folder); File.WriteAllText(path = Path.Combine(folder, name), string.Empty); }
            public void Dispose() { File.Delete(path); }
        }

        [Fact]
        public void Within_the_grace_period_a_new_key_is_licensed()
        {
            using var key = new LicenseKey(Driver);
            Assert.True(key.isLicensed);
        }

        [Fact]
        public void After_a_short_grace_without_a_key_it_is_not_licensed_and_onLicensed_fires()
        {
            // The second argument shortens the grace period, so it lapses within the default
            // 10-second wait. onLicensed fires then, with isLicensed false.
            using var key = new LicenseKey(Driver, 1);
            bool fired = false;
            key.onLicensed = () => fired = true;
            Helpers.Until(() => fired);
            Assert.False(key.isLicensed);
        }

        [Fact]
        public void A_wrong_key_and_a_SITE_entry_with_a_wrong_key_leave_it_unlicensed()
        {
            using var key = new LicenseKey(Driver, 1);
            Helpers.Until(() => !key.isLicensed);
            key.Changed(WrongKey);
            Assert.False(key.isLicensed);
            // The entry file name follows the entryName rule key~sku~id~version, with an empty id.
            Assert.True(File.Exists(Path.Combine(Licensed, WrongKey + "~CoolMaster~~1.0.0")));

            var checks = new ConcurrentQueue<string>();
            key.onConsole = checks.Enqueue;
            // A SITE file for the wrong key is expected to trigger a command check, logged on
            // onConsole. Waiting for that line proves the file was read before the test asserts
            // that the key is still unlicensed.
            using (new Flag(Licensed, WrongKey + "~SITE"))
                Helpers.Until(() => checks.Contains("LicenseKey hasCommand CoolMaster"));
            Assert.False(key.isLicensed);
        }

        [Fact]
        public void The_debugging_flag_file_turns_debugging_on_and_raises_onDebugging()
        {
            using var key = new LicenseKey(Driver);
            bool fired = false;
            key.onDebugging = () => fired = true;
            using (new Flag("/user/licenses/debugging", "CoolMaster"))
                key.Changed(null);
            Assert.True(key.isDebugging && fired);
        }

        [Fact]
        public void The_platform_follows_the_testing_flag_and_turns_its_console_on_while_debugging()
        {
            var console = new ConcurrentQueue<string>();
            using (new Flag("/user/licenses/debugging", "CoolMaster"))
            using (var platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources { Console = console.Enqueue }))
            {
                // The debugging flag exists before the platform is built, so its console is
                // expected to be on from construction.
                Assert.Contains("CoolMaster 1.0.0 console on", console);
                Assert.False(platform.isTesting);
                // Testing follows the CoolMaster.debugging file: it is expected on while the file
                // exists and off once the using block deletes it.
                using (new Flag("/user/licenses", "CoolMaster.debugging"))
                    Helpers.Until(() => platform.isTesting);
                Helpers.Until(() => !platform.isTesting);
            }
        }

        [Fact]
        public void While_not_licensed_the_platform_reports_an_error_and_links_nothing()
        {
            // With the development flag present, the platform is expected to be unlicensed at
            // once. Apply then returns a license error and commits nothing.
            using (new Flag("/user/licenses/development", "CoolMaster"))
            {
                var host = new Host();
                var errors = (Crestron.DeviceDrivers.SDK.EntityModel.Values.ConfigurationItemErrors)host.Apply("127.0.0.1", 10102, true);
                Assert.Equal("CoolMaster is not licensed", errors["license"]);
                Assert.Equal(0, host.Committed);
                host.Platform.Dispose();
            }
        }

        [Fact]
        public void Dispose_removes_the_entry_file_it_wrote()
        {
            // With no key, the entry name starts with an empty key field.
            string entry = Path.Combine(Licensed, "~CoolMaster~~1.0.0");
            var key = new LicenseKey(Driver);
            Assert.True(File.Exists(entry));
            key.Dispose();
            Assert.False(File.Exists(entry));
        }

        [Fact]
        public void Entry_names_are_built_and_parsed_by_the_file_rules()
        {
            // A worked case: the key is trimmed and uppercased to ABCD-12, the id keeps only
            // letters and digits so id-9! becomes id9, and the version drops its v. Without id and
            // version, only key~sku remains.
            Assert.Equal("ABCD-12~SKU~id9~1.2.3", SOLNOTECLicenseFiles.entryName("SKU", " abcd-12", "id-9!", "v1.2.3"));
            Assert.Equal("ABCD~SKU", SOLNOTECLicenseFiles.entryName("SKU", "abcd"));
            Assert.Equal("INVALID", SOLNOTECLicenseFiles.fileKey("abcx"));
            // A key containing x, or one 65 characters long, gives INVALID.
            Assert.Equal("INVALID", SOLNOTECLicenseFiles.fileKey(new string('A', 65)));

            // Exactly four tilde-separated parts make an entry. A name with no tilde is read as a
            // bare sku, and five parts is not an entry.
            var parsed = SOLNOTECLicenseFiles.parse("K~S~I~V");
            Assert.Equal((true, "K", "S", "I", "V"), (parsed.isEntry, parsed.key, parsed.sku, parsed.id, parsed.version));
            Assert.False(SOLNOTECLicenseFiles.parse("plain").isEntry);
            Assert.Equal("plain", SOLNOTECLicenseFiles.parse("plain").sku);
            Assert.False(SOLNOTECLicenseFiles.parse("a~b~c~d~e").isEntry);
        }
    }
}
