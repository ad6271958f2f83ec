/*
 * Hosts a CoolMaster HVAC gateway as a platform driver. The constructor builds the network
 * configuration form and wires the gateway object's callbacks. Each configuration apply feeds the
 * entered address, port and temperature scale into setLink, which links the gateway only when
 * those settings change. commitControllers(item) turns CoolMasterUnit items into paired HVAC
 * devices, and commitManager(item) forwards device updates to the base class. The shared state is
 * CIO, the configuration helper built by commitControllers and read by ApplyConfigurationItems and
 * setLink, so commitControllers must run before any configuration is applied.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;

using SOLNOTEC.Devices;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Platform;
using Crestron.DeviceDrivers.SDK.EntityModel.Values;

namespace SOLNOTEC.SDK.CoolMaster.Platform
{
    public class Platform :
        CPLLCSDKPlatform
    {
        /// <summary>
        /// Both values are read once from this assembly; the name also prefixes the
        /// ApplyConfigurationItems console trace.
        /// </summary>
        private static readonly string driverName = typeof(Platform).Assembly.GetName().Name;
        private static readonly string platformVersionString = SOLNOTECLicenseFiles.driverVersion(typeof(Platform).Assembly);
        /// <summary>
        /// Gateway client owned by this platform; Dispose releases it before the base class is
        /// disposed.
        /// </summary>
        private readonly
            SOLNOTECCoolMaster coolMaster =
                      new SOLNOTECCoolMaster();
        /// <summary>
        /// Remembers the last address, port, encryption and temperature scale used so repeated
        /// configuration calls do not relink to the same target.
        /// </summary>
        private string lastLinkInfo = String.Empty;
        public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) :
            base(args, resources, _platform, driverName, platformVersionString)
        {
            // Order matters: commitControllers creates CIO and the configuration controller before
            // commitManager hooks the gateway callbacks. Any exception is reported rather than
            // thrown, so a failure here leaves a partly wired platform.
            try
            {
                useHVACOverview = true;
                commitControllers();
                commitManager();
            }
            catch (Exception E)
            {
                this.onException("...ctor:", E);
            }
        }

        /// <summary>
        /// Define Device Operation Timings
        /// </summary>
        static SOLNOTECBaseDevice _platform = new SOLNOTECBaseDevice()
        {
            Name = "CoolMaster-hvacs-platform:CoolMaster",
            URL = "CoolMaster-platform.cmh"
        };
        public override void Dispose()
        {
            onConsole?.Invoke("public override void Dispose()");
            coolMaster.Dispose();

            base.Dispose();
        }

        protected override void handleDebug()
        {
            onConsole?.Invoke("protected override void handleDebug()");
            base.handleDebug();
            // Runs after base.handleDebug so the gateway picks up onConsole as it stands once the
            // base handler has run.
            coolMaster.setConsole(onConsole);
        }

        private void commitControllers()
        {
            onConsole?.Invoke("private void commitControllers()");

            // CIO is replaced on every call. The address starts empty with the gateway's default
            // port, and the scale starts as Celsius.
            CIO = new CPLLCIO(_DisplayName, _shortName);
            // Console output is attached only when a console exists, while exceptions are always
            // routed.
            if (hasConsole)
            {
                CIO.onConsole = toConsole;
            }
            CIO.onException = onException;
            CIO.establishIP(string.Empty, SOLNOTECCoolMaster.cDefaultPort);
            CIO.addStep(stepId: "Network");
            CIO.addLM(_platform.URL);
            CIO.addTempScale(isCelsius: true);
            CPLLCIO.fillIn(CIO.Args.Definition.Items);
            // The controller calls back into ApplyConfigurationItems for each apply action on the
            // form.
            ConfigurationController = new DelegateDataDrivenConfigurationController(
                                        CIO.Args,
                                        ApplyConfigurationItems);
            CIO.ConfigurationController = ConfigurationController;
        }

        private void commitManager()
        {
            onConsole?.Invoke("private void commitManager()");

            coolMaster.onConsole = this.onConsole;
            coolMaster.onException = onException;
            coolMaster.onError = onError;
            // Each method group binds to whichever commitControllers or commitManager overload
            // matches that callback's delegate type.
            coolMaster.onInvalidIP = invalidIPAddress;
            coolMaster.onAdd = commitControllers;
            coolMaster.onUpdate = commitManager;
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(
                                                DataDrivenConfigurationController.ApplyConfigurationAction action,
                                                string stepId,
                                                IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{driverName}: protected override void ApplyConfigurationItems(ApplyConfigurationAction {action},stepId {stepId},values)");
            try
            {
                // The advanced step is accepted as is and returns null, meaning no errors.
                if (stepId == "__AdvancedConfigurationStep__")
                {
                    return null;
                }
                base.ApplyConfigurationItems(action, stepId, values);

                // Errors from the base apply stop here, so no link is attempted with bad values.
                if (CIO.Errors.Count > 0)
                {
                    return this.handleApplyConfigurationItemsReturn();
                }
                // && binds tighter than ||, so Validate links on any step, while UpdateValues
                // links only for the listed steps.
                if (action == DataDrivenConfigurationController.ApplyConfigurationAction.Validate || action == DataDrivenConfigurationController.ApplyConfigurationAction.UpdateValues && (stepId == "__AdvancedConfigurationStep__" ||
                    stepId == "Network"))
                {
                    setLink();
                }
            }
            catch (Exception E)
            {
                // Exceptions are reported, and the method still returns the current error set.
                onException("", E);
            }

            return this.handleApplyConfigurationItemsReturn();
        }

        private void setLink()
        {
            onConsole?.Invoke($"private void setLink()");

            // A null address stays null through ?.Trim and is treated like an empty one below.
            string ip = CIO.IP.address?.Trim();
            int port = (int)CIO.IP.port;
            // Encryption is on only when the option equals the encrypt id exactly; any other or
            // missing value means off.
            string encrypted = CIO.getString("__AdvancedConfigurationStep_Encryption__");
            bool connectEncrypt =
                                encrypted == "__AdvancedConfigurationStep_Encryption_Encrypt__";

            if (port <= 0) port = SOLNOTECCoolMaster.cDefaultPort;
            string linkInfo = $"{ip}.{port}.{connectEncrypt}.{CIO.isCelsius}";
            if (!string.IsNullOrEmpty(ip) && linkInfo != lastLinkInfo)
            {
                // The key is stored before linking, so if Link throws, the same settings are not
                // retried until something in the key changes.
                lastLinkInfo = linkInfo;
                coolMaster.Link(ip, port, CIO.isCelsius);
                onEnd();
            }
        }

        private void commitControllers(SOLNOTECBaseDevice item)
        {
            onConsole?.Invoke($"Start Here {item.ID}:{item.Name}");
            try
            {
                // Items that are not CoolMasterUnit, or that filterPairedDevice rejects, are
                // skipped without error.
                if (!(item is CoolMasterUnit it) || filterPairedDevice(item)) return;
                var comm = new CPLLCSDKPairedHVAC(this, it, hasConsole);
                establishPairedDevice(comm, item, comm.UxCategory);
                onEnd();
            }
            catch (Exception E)
            {
                this.onException("...commitControllers:", E);
            }
        }
        private void commitManager(SOLNOTECBaseDevice item)
        {
            onConsole?.Invoke($"Manager: {item.ID}");
            try
            {
                // Passes the item unchanged to the base update handler; failures are reported, not
                // thrown.
                onUpdate(item);
            }
            catch (Exception E)
            {
                this.onException("...CoolMaster-hvacs-platform.Manager:", E);
            }
        }
    }
}
