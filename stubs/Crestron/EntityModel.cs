// Stand-in for the host's device-driver SDK (entity model): plain holders of the values they are
// given, with no logic of the host's own.
using System.Collections.Generic;

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary>One value the host hands a driver.</summary>
    public struct DriverEntityValue
    {
        public DriverEntityValue(object value) { Value = value; }

        public object Value { get; }
    }
}

namespace Crestron.DeviceDrivers.EntityModel.Values
{
    public enum DriverEntityValueType { None, Boolean, Integer, Number, String, Object, List }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    using Crestron.DeviceDrivers.EntityModel.Values;

    public class DriverEntityLocalizedString
    {
        public DriverEntityLocalizedString(string text, string id) { Text = text; Id = id; }

        public string Text { get; }
        public string Id { get; }
    }

    public class DriverEntityAvailableValue
    {
        public DriverEntityAvailableValue(string id, DriverEntityLocalizedString label, bool isDefault)
        {
            Id = id;
            Label = label;
            IsDefault = isDefault;
        }

        public string Id { get; }
        public DriverEntityLocalizedString Label { get; }
        public bool IsDefault { get; }
    }

    public class DriverEntityTypeDefinition
    {
        public DriverEntityTypeDefinition(DriverEntityValueType type, DriverEntityValueType itemType, string itemTypeRef,
            DriverEntityTypeDefinition itemTypeDefinition, string units, List<DriverEntityAvailableValue> availableValues,
            Dictionary<string, DriverEntityPropertyDefinition> properties)
        {
            Type = type;
            ItemType = itemType;
            ItemTypeRef = itemTypeRef;
            ItemTypeDefinition = itemTypeDefinition;
            Units = units;
            AvailableValues = availableValues;
            Properties = properties;
        }

        public DriverEntityValueType Type { get; }
        public DriverEntityValueType ItemType { get; }
        public string ItemTypeRef { get; }
        public DriverEntityTypeDefinition ItemTypeDefinition { get; }
        public string Units { get; }
        public List<DriverEntityAvailableValue> AvailableValues { get; }
        public Dictionary<string, DriverEntityPropertyDefinition> Properties { get; }
    }

    public class DriverEntityPropertyDefinition
    {
        public DriverEntityPropertyDefinition(string typeRef = null, DriverEntityTypeDefinition type = null, string rangeProperty = null,
            string relativeRange = null, string units = null, string availableValues = null)
        {
            TypeRef = typeRef;
            Type = type;
            RangeProperty = rangeProperty;
            RelativeRange = relativeRange;
            Units = units;
            AvailableValues = availableValues;
        }

        public string TypeRef { get; }
        public DriverEntityTypeDefinition Type { get; }
        public string RangeProperty { get; }
        public string RelativeRange { get; }
        public string Units { get; }
        public string AvailableValues { get; }
    }
}
