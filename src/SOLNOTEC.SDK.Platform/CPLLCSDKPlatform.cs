/*
 * Base for a platform the host loads, keeping the host's callbacks (resources), a LicenseKey that
 * gates applying configuration and switches console output, the CIO configuration and a locked
 * table of paired HVAC devices. CIO and ConfigurationController are never assigned here, so a
 * derived class must set them before the host applies configuration. ApplyConfigurationItems
 * writes each value into CIO and returns CIO's errors as a new collection, or null. Pairing goes
 * through establishPairedDevice, after which onUpdate forwards changes for that ID.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Values;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Base of a platform the host loads: its configuration, its licence, and the devices it pairs
    /// with the host.
    /// </summary>
    public class CPLLCSDKPlatform : ICPLLCOwner, IDisposable
    {
        public Action<string> onConsole;

        protected readonly DriverImplementationResources resources;
        protected readonly string _driverName;
        protected readonly string version;
        protected string _DisplayName;
        protected string _shortName;
        protected bool hasConsole;
        protected bool useHVACOverview;
        protected CPLLCIO CIO;

        private readonly LicenseKey license;
        private readonly Dictionary<string, CPLLCSDKPairedHVAC> paired = new Dictionary<string, CPLLCSDKPairedHVAC>();

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources,
                                SOLNOTECBaseDevice platform, string driverName, string version)
        {
            this.resources = resources;
            _driverName = driverName;
            this.version = version;
            _DisplayName = platform.Name;
            _shortName = driverName;
            // GetType() gives the runtime type, so the licence is read for the derived platform's
            // assembly.
            license = new LicenseKey(GetType().Assembly);
            license.onException = onException;
            license.onDebugging = handleDebug;
            // handleDebug runs now and again whenever the licence raises onDebugging, so the
            // console follows the licence's debugging state. Because it is virtual, an override
            // runs here before the derived constructor's body.
            handleDebug();
        }

        public ReflectedAttributeDriverEntity Entity { get; } = new ReflectedAttributeDriverEntity();

        public bool isTesting => license.isTesting;

        /// <summary>What the host applies the configuration steps through.</summary>
        public DataDrivenConfigurationController ConfigurationController { get; protected set; }

        public virtual void Dispose()
        {
            license.Dispose();
        }

        /// <summary>The console is on while the licence reports debugging.</summary>
        protected virtual void handleDebug()
        {
            hasConsole = license.isDebugging;
            // While debugging is off, onConsole is null, so every onConsole?.Invoke in the
            // platform does nothing.
            onConsole = hasConsole ? toConsole : (Action<string>)null;
            onConsole?.Invoke($"{_driverName} {version} console on");
        }

        public void toConsole(string text)
        {
            resources?.Console?.Invoke(text);
        }

        public void onException(string text, Exception e)
        {
            onError(text + " " + e.Message);
        }

        public void onError(string text)
        {
            resources?.Error?.Invoke(text);
        }

        /// <summary>Stores the step's values in CIO; while not licensed that is an error and nothing is stored.</summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action,
                                                                          string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // Cleared first so the result holds only this call's errors.
            CIO.Errors.Clear();
            if (!license.isLicensed)
            {
                CIO.Errors["license"] = _driverName + " is not licensed";
                return handleApplyConfigurationItemsReturn();
            }
            // A null dictionary applies nothing. A null entry passes null to setValue, where port
            // and scale become 0 and false.
            foreach (KeyValuePair<string, DriverEntityValue?> value in values ?? new Dictionary<string, DriverEntityValue?>())
                CIO.setValue(value.Key, value.Value?.Value);
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>CIO's errors for the host, null when there are none.</summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            if (CIO.Errors.Count == 0)
                return null;
            // A copy, so clearing CIO.Errors on the next call leaves what the host already holds
            // unchanged.
            ConfigurationItemErrors errors = new ConfigurationItemErrors();
            foreach (KeyValuePair<string, string> error in CIO.Errors)
                errors[error.Key] = error.Value;
            return errors;
        }

        protected void invalidIPAddress()
        {
            // With CIO null, the address prints empty. Otherwise IP also reads the port and throws
            // KeyNotFoundException if none is stored.
            onError("invalidIPAddress: " + CIO?.IP.address);
        }

        /// <summary>Tells the host a round of changes is done.</summary>
        protected void onEnd()
        {
            resources?.Committed?.Invoke();
        }

        /// <summary>True when the device is paired already.</summary>
        protected bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            // Every access to paired happens under its lock.
            lock (paired)
                return paired.ContainsKey(device.ID);
        }

        protected void establishPairedDevice(CPLLCSDKPairedHVAC pairedDevice, SOLNOTECBaseDevice device, string category)
        {
            lock (paired)
                paired[device.ID] = pairedDevice;
            // Called after the lock is released. Pairing an ID again replaces the entry and calls
            // Paired again.
            resources?.Paired?.Invoke(device.ID, pairedDevice, category);
        }

        /// <summary>Tells the host that the device's paired state changed.</summary>
        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            // Devices not paired here raise nothing.
            if (filterPairedDevice(device))
                resources?.Updated?.Invoke(device.ID);
        }
    }
}
