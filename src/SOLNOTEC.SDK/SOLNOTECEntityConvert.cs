using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace SOLNOTEC.SDK
{
    /// <summary>Maps .NET names and types onto the entity model.</summary>
    public static class SOLNOTECEntityConvert
    {
        /// <summary>"Boss Office" and "BossOffice" give "bossOffice".</summary>
        public static string camelCase(string name)
        {
            string[] words = (name ?? string.Empty).Split(new[] { ' ', '_', '-', '.' }, StringSplitOptions.RemoveEmptyEntries);
            string joined = string.Concat(words.Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
            return joined.Length == 0 ? joined : char.ToLowerInvariant(joined[0]) + joined.Substring(1);
        }

        /// <summary>
        /// The value type of a .NET type; a collection gives List with its item's kind as listKind
        /// and the item's reference; a class marked EntityDataType gives its Id as reference.
        /// </summary>
        public static void describe(Type type, out DriverEntityValueType valueType, out DriverEntityValueType listKind,
                                    out string typeRef, out string itemTypeRef)
        {
            listKind = DriverEntityValueType.None;
            itemTypeRef = null;
            Type item = type == typeof(string) ? null : type.GetInterfaces().Append(type)
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
            if (item != null)
            {
                valueType = DriverEntityValueType.List;
                typeRef = null;
                describe(item, out listKind, out _, out itemTypeRef, out _);
                return;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            typeRef = type.GetCustomAttribute<EntityDataTypeAttribute>()?.Id;
            if (typeRef != null)
                valueType = DriverEntityValueType.Object;
            else if (type == typeof(bool))
                valueType = DriverEntityValueType.Boolean;
            else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                valueType = DriverEntityValueType.Number;
            else if (type.IsPrimitive)
                valueType = DriverEntityValueType.Integer;
            else if (type == typeof(string) || type.IsEnum)
                valueType = DriverEntityValueType.String;
            else
                valueType = DriverEntityValueType.Object;
        }
    }

    /// <summary>Reads the entity shape of a class.</summary>
    public static class SOLNOTECGetType
    {
        /// <summary>The types of T's entity properties by name.</summary>
        public static Dictionary<string, Type> getPropertyType<T>()
        {
            return typeof(T).GetProperties()
                .Where(p => p.GetCustomAttribute<EntityPropertyAttribute>() != null)
                .ToDictionary(p => p.Name, p => p.PropertyType);
        }

        /// <summary>Object for a class with entity properties, otherwise the value type of T itself.</summary>
        public static DriverEntityValueType getDriverEntityValueType<T>(ICPLLCOwner owner, Dictionary<string, Type> types)
        {
            if (types.Count > 0)
                return DriverEntityValueType.Object;
            SOLNOTECEntityConvert.describe(typeof(T), out DriverEntityValueType valueType, out _, out _, out _);
            return valueType;
        }
    }
}
