using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// SOLNOTEC Entity DataType
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SOLNOTECTypeDefinition<T> : ICPLLCTypeDefinition
    {
        /// <summary>
        /// Held privately so the onConsole getter can suppress it when the owner is not in testing
        /// mode.
        /// </summary>
        private Action<string> _onConsole;
        public Action<string, Exception> onException;
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;

        /// <summary>
        /// Name of type
        /// </summary>
        private string _TypeName;

        /// <summary>
        /// instance of class
        /// </summary>
        internal Crestron.DeviceDrivers.SDK.EntityModel.ReflectedAttributeDriverEntity _driverEntityInst;

        /// <summary>
        /// Owner 
        /// </summary>
        internal ICPLLCOwner _owner;

        /// <summary>
        /// Delegate Command Instance
        /// </summary>
        internal Crestron.DeviceDrivers.SDK.EntityModel.DelegateCommandInstance _executeCommand;

        /// <summary>
        /// The Type of Class
        /// </summary>
        internal Type _type;

        /// <summary>
        /// A list of Properties for this Class Type
        /// </summary>
        public List<KeyValuePair<string, DriverEntityPropertyDefinition>> _properties { get; set; }

        /// <summary>
        /// A list of available values for this Class
        /// </summary>
        public List<DriverEntityAvailableValue> _availableValues { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public SOLNOTECTypeDefinition()
        {
        }
        /// <summary>
        /// to create definition with owner and name
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="name"></param>
        public SOLNOTECTypeDefinition(ICPLLCOwner owner, string name)
            : this(owner, name, null)
        {
        }
        /// <summary>
        /// to create definition with owner, name and class type
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public SOLNOTECTypeDefinition(ICPLLCOwner owner, string name, Type type)
        {
            // The parameterless constructor skips all of this, leaving the owner, entity and lists
            // null until assigned.
            _owner = owner;
            this.Name = name;
            // Requires a non-null owner; the entity instance is taken from it once here, so Create
            // and Remove act on that entity even if the owner's Entity later changes.
            this._driverEntityInst = _owner.Entity;
            _type = type;
            _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            _availableValues = new List<DriverEntityAvailableValue>();
        }

        /// <summary>
        /// The console callback is handed out only while the owner reports testing; with no owner
        /// the null-propagation falls back to true, so it is always handed out before an owner is
        /// set.
        /// </summary>
        public Action<string> onConsole { get { return _owner?.isTesting ?? true ? _onConsole : null; } set { _onConsole = value; } }

        /// <summary>
        /// set/get name of class
        /// </summary>
        public string Name { get { return _TypeName; } set { _TypeName = value; } }
        /// <summary>
        /// to display name of class
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "class " + Name + " ";
        }

        /// <summary>
        /// method to add enum values
        /// </summary>
        ///<typeparam name="T1">generic type of class obj</typeparam>
        public void AddEnumAvailableValues<T1>()
        {
            onConsole?.Invoke($"Class {Name} - About to add possibly null enum values in SOLNOTECTypeDefintion");

            AddEnumAvailableValues(typeof(T1));
        }
        /// <summary>
        /// to add enum values 
        /// </summary>
        /// <param name="enumType">type of class obj</param>
        public void AddEnumAvailableValues(System.Type enumType)
        {
            onConsole?.Invoke($"Class {Name} - About to add values in SOLNOTECTypeDefintion {enumType.Name}");

            AddAvailableValues(Enum.GetNames(enumType).ToList());
        }
        /// <summary>
        /// to add  available values for class
        /// </summary>
        /// <param name="availableValues">list of available values</param>
        public void AddAvailableValues(List<string> availableValues)
        {
            onConsole?.Invoke($"Class {Name} - About to do actual available values in SOLNOTECTypeDefintion");
            // Each name becomes one available value whose id is the camel-cased name and whose
            // label is the name as given; duplicates are added again, not merged.
            foreach (string val in availableValues)
            {
                var uuid = SOLNOTECEntityConvert.camelCase(val);
                var value = new DriverEntityLocalizedString(text: val, id: null);
                var available = new DriverEntityAvailableValue(uuid, value, false);
                _availableValues.Add(available);
            }
        }
        /// <summary>
        /// to add property to class object
        /// </summary>
        /// <param name="name">name of property</param>
        /// <param name="typeRef">id of type</param>
        public void AddProperty(string name, string typeRef)
        {
            onConsole?.Invoke($"Class {Name} - About to add typeref value {name} values in SOLNOTECTypeDefintion {typeRef}");
            // Recreated here because the list has a public setter and may have been set to null.
            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }
            DriverEntityPropertyDefinition prop = new DriverEntityPropertyDefinition(typeRef: typeRef);
            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, prop));
        }
        /// <summary>
        /// to add property to class
        /// </summary>
        /// <param name="name">name of property</param>
        /// <param name="typeRef">id of type</param>
        /// <param name="itemTypeRef">id of item type</param>
        /// <param name="rangeProperty">localization string</param>
        /// <param name="relativeRange">minimum and maximum range</param>
        /// <param name="availableValues">list of available values for a property</param>
        /// <param name="units">unit of measure</param>
        public void AddProperty<T1>(string name, string typeRef = null, string itemTypeRef = null, string rangeProperty = null,
                               string relativeRange = null, string availableValues = null, string units = null)
        {
            AddProperty(name, typeof(T1), typeRef, itemTypeRef, rangeProperty, relativeRange, availableValues, units);
        }
        /// <summary>
        /// to add property to class
        /// </summary>
        /// <param name="name">name of property</param>
        /// <param name="type">type of property</param>
        /// <param name="typeRef">id of type</param>
        /// <param name="itemTypeRef">id of item type</param>
        /// <param name="rangeProperty">localization string</param>
        /// <param name="relativeRange">minimum and maximum range</param>
        /// <param name="availableValues">list of available values for a property</param>
        /// <param name="units">unit of measure</param>
        public void AddProperty(string name, Type type, string typeRef = null, string itemTypeRef = null, string rangeProperty = null,
                               string relativeRange = null, string availableValues = null, string units = null)
        {
            onConsole?.Invoke($"Class {Name} - About to add type value {name} values in SOLNOTECTypeDefintion {type.Name}");
            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }
            SOLNOTECEntityConvert.describe(type, out DriverEntityValueType valueType, out DriverEntityValueType listKind,
                                                    out string tref, out string itemTref);
            // Explicit references win; the ones derived from the type fill in only what the caller
            // left null.
            typeRef = typeRef ?? tref;
            itemTypeRef = itemTypeRef ?? itemTref;
            // A full inline type definition is built only when no type reference exists, so a
            // property carries either a reference or a built-in type, never both.
            DriverEntityTypeDefinition typeIfBuiltin = typeRef == null ?
                new DriverEntityTypeDefinition(valueType, listKind, itemTypeRef, null, units, null, null) : null; // Built in type, such as string, list etc
            var prop = new DriverEntityPropertyDefinition(
                typeRef: typeRef,
                type: typeIfBuiltin,
                rangeProperty: rangeProperty,
                relativeRange: relativeRange,
                units: units,
                availableValues: availableValues);

            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, prop));
            onConsole?.Invoke($"Class {Name} - Added Key {name} values in SOLNOTECTypeDefintion DriverEntityValueType {valueType} " +
                    $"ListKind {listKind} typeRef {typeRef} itemTypeRef {itemTypeRef}");
        }
        /// <summary>
        /// to build definition
        /// </summary>
        public void Create()
        {
            onConsole?.Invoke($"Class {Name} - About to create from SOLNOTECTypeDefintion");

            // Empty collections are passed as null rather than empty; Count is read before the
            // null-conditional, so a null list throws here instead of yielding null.
            Dictionary<string, DriverEntityPropertyDefinition> wrkProps =
                _properties.Count == 0
                ? null
                : _properties?.ToDictionary(p => p.Key, p => p.Value);

            List<DriverEntityAvailableValue> wrkAvailableValues =
               _availableValues.Count == 0
               ? null
               : _availableValues?.ToList();

            // The value type of the definition comes from T, while _type is what the type instance
            // is bound to; the two are set independently.
            var types = SOLNOTECGetType.getPropertyType<T>();
            var typeDef = new DriverEntityTypeDefinition(SOLNOTECGetType.getDriverEntityValueType<T>(_owner, types), default, null, null, null, wrkAvailableValues, wrkProps);
            var typeInst = new CPLLCSDKEntityTypeInstance(typeDef, _type);
            // Registers under Name; Remove uses the same Name, so renaming between Create and
            // Remove leaves the registration in place.
            _driverEntityInst.AddTypeReference(Name, typeInst);
            onConsole?.Invoke($"Class {Name} - Done creating onto _owner from SOLNOTECTypeDefintion");
        }

        /// <summary>
        /// to remove deinfiton
        /// </summary>
        public void Remove()
        {
            onConsole?.Invoke($"Class {Name} - About to remove from SOLNOTECTypeDefintion");
            this._driverEntityInst.RemoveTypeReference(Name);
        }
    }
}
