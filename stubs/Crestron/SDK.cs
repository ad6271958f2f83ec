// Stand-in for the host's device-driver SDK (driver creation, configuration and entities): values
// are kept and delegates called; the host's own logic is not rebuilt.
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Values;

namespace Crestron.DeviceDrivers.SDK
{
    /// <summary>What the host hands a driver when it creates it.</summary>
    public class DriverControllerCreationArgs
    {
    }

    /// <summary>The host's side of a driver: the hooks through which the driver reaches the host.</summary>
    public class DriverImplementationResources
    {
        /// <summary>A console line of the driver.</summary>
        public Action<string> Console;
        /// <summary>An error the driver reports.</summary>
        public Action<string> Error;
        /// <summary>A paired device handed to the host: its ID, the device and its category.</summary>
        public Action<string, object, string> Paired;
        /// <summary>The ID of a paired device whose state changed.</summary>
        public Action<string> Updated;
        /// <summary>The driver finished a round of changes.</summary>
        public Action Committed;
    }

    /// <summary>A configuration step the host shows and applies.</summary>
    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { Validate, UpdateValues }

        protected DataDrivenConfigurationController(ConfigurationArgs args) { Args = args; }

        public ConfigurationArgs Args { get; }

        /// <summary>Called by the host when it applies the values of a step.</summary>
        public abstract ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId,
                                                                         IDictionary<string, DriverEntityValue?> values);
    }

    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply;

        public DelegateDataDrivenConfigurationController(ConfigurationArgs args,
            Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
            : base(args)
        {
            this.apply = apply;
        }

        public override ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId,
                                                                         IDictionary<string, DriverEntityValue?> values)
        {
            return apply(action, stepId, values);
        }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel.Values
{
    /// <summary>Messages by configuration item ID.</summary>
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
    }

    /// <summary>What a configuration controller is built from.</summary>
    public class ConfigurationArgs
    {
        public ConfigurationDefinition Definition { get; } = new ConfigurationDefinition();
    }

    public class ConfigurationDefinition
    {
        public List<ConfigurationItem> Items { get; } = new List<ConfigurationItem>();
    }

    public class ConfigurationItem
    {
        public string Id;
        public string StepId;
        public DriverEntityValue? Value;
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    /// <summary>The driver's entity: holds the types registered on it.</summary>
    public class ReflectedAttributeDriverEntity
    {
        private readonly Dictionary<string, object> types = new Dictionary<string, object>();

        public IReadOnlyDictionary<string, object> TypeReferences => types;

        public void AddTypeReference(string name, object typeInstance) { types[name] = typeInstance; }

        public void RemoveTypeReference(string name) { types.Remove(name); }
    }

    /// <summary>A command of an entity, run through a delegate.</summary>
    public class DelegateCommandInstance
    {
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum)]
    public class EntityDataTypeAttribute : Attribute
    {
        public string Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EntityPropertyAttribute : Attribute
    {
    }
}
