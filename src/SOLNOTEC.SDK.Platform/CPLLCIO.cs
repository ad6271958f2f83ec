/*
 * Keeps a platform's configuration in two forms: as ConfigurationItem entries in
 * Args.Definition.Items, each tagged with the step current when it was added, and as a dictionary
 * of values by item ID. Setup calls addStep and the add methods, then fillIn. When the host
 * applies values, setValue replaces dictionary entries with converted ones and records failures in
 * Errors, which the platform clears and returns. IP and isCelsius read the converted values back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel.Values;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The platform's configuration: the items of its steps and the values the host applied.
    /// </summary>
    public class CPLLCIO
    {
        public const string cAddress = "address";
        public const string cPort = "port";
        public const string cUrl = "url";
        public const string cCelsius = "celsius";

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private string step;

        public CPLLCIO(string displayName, string shortName)
        {
        }

        public ConfigurationArgs Args { get; } = new ConfigurationArgs();
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        public ConfigurationItemErrors Errors { get; } = new ConfigurationItemErrors();

        /// <summary>
        /// Throws KeyNotFoundException until a port has been added or applied; the address is null
        /// if none was stored.
        /// </summary>
        public (string address, long port) IP => (getString(cAddress), Convert.ToInt64(values[cPort], CultureInfo.InvariantCulture));

        /// <summary>The configured temperature scale.</summary>
        public bool isCelsius => Convert.ToBoolean(values[cCelsius], CultureInfo.InvariantCulture);

        public void establishIP(string address, long port)
        {
            addItem(cAddress, address);
            addItem(cPort, port);
        }

        /// <summary>Items added after this belong to the step.</summary>
        public void addStep(string stepId)
        {
            step = stepId;
        }

        public void addLM(string url)
        {
            addItem(cUrl, url);
        }

        public void addTempScale(bool isCelsius)
        {
            addItem(cCelsius, isCelsius);
        }

        /// <summary>Items added before any step belong to the first step.</summary>
        public static void fillIn(List<ConfigurationItem> items)
        {
            // Takes the first step in list order. For example, items address(null), port(null),
            // url("Cloud") give address and port the step "Cloud". With no step anywhere, nothing
            // changes.
            string first = items.Select(i => i.StepId).FirstOrDefault(s => s != null);
            foreach (ConfigurationItem item in items.Where(i => i.StepId == null))
                item.StepId = first;
        }

        public string getString(string id)
        {
            return values.TryGetValue(id, out object value) ? value?.ToString() : null;
        }

        /// <summary>Store an applied value; a port or scale that does not convert is an error of its item.</summary>
        public void setValue(string id, object value)
        {
            onConsole?.Invoke($"CPLLCIO.setValue {id}={value}");
            try
            {
                // Port "10102" becomes 10102L, and celsius "false" or "True" becomes a bool. A
                // value like "abc" throws, its message is kept under the item's ID and the earlier
                // value stays. A null value converts to 0 or false without error, other IDs are
                // stored as given, and other exception types propagate.
                if (id == cPort)
                    value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                else if (id == cCelsius)
                    value = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                values[id] = value;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                Errors[id] = e.Message;
            }
        }

        private void addItem(string id, object value)
        {
            values[id] = value;
            // Calling twice with the same ID keeps the last value but appends a second item.
            Args.Definition.Items.Add(new ConfigurationItem { Id = id, StepId = step, Value = new DriverEntityValue(value) });
        }
    }
}
