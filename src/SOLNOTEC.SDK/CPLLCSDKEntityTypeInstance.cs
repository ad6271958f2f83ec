using System;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK
{
    /// <summary>A type definition bound to the class it describes, as registered on an entity.</summary>
    public class CPLLCSDKEntityTypeInstance
    {
        public CPLLCSDKEntityTypeInstance(DriverEntityTypeDefinition definition, Type type)
        {
            Definition = definition;
            Type = type;
        }

        public DriverEntityTypeDefinition Definition { get; }

        public Type Type { get; }
    }
}
