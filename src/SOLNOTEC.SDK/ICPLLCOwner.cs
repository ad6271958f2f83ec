using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
    /// <summary>Owner of SDK parts: the entity they register on.</summary>
    public interface ICPLLCOwner
    {
        ReflectedAttributeDriverEntity Entity { get; }

        bool isTesting { get; }
    }

    /// <summary>A type definition its holder can build and remove.</summary>
    public interface ICPLLCTypeDefinition
    {
        string Name { get; set; }

        void Create();

        void Remove();
    }
}
