/*
 * Unit tests run the SDK wrappers against a fresh Platform. One test builds a type definition,
 * checks how each property is registered on the platform entity, and checks that removal clears
 * it. The other drives an interlocked device list through setMode calls and checks which button
 * stays current.
 */
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.CoolMaster.Platform;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extensions;
using Xunit;

namespace CoolMaster.Tests
{
    public class SdkTests
    {
        [Fact]
        public void A_type_registers_on_the_platform_entity_under_its_name_until_removed()
        {
            // Each test makes and disposes its own platform, so registrations from one test never
            // carry into the other.
            using var platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources());
            var type = new SOLNOTECTypeDefinition<EntryUserManagementSchedule>(platform, "entry:Schedule", typeof(EntryUserManagementSchedule));
            type.AddEnumAvailableValues<EntryUserManagementAccessType>();
            type.AddProperty<string>("Label");
            type.AddProperty<List<MediaDeviceConnector>>("Connectors");
            type.AddProperty<EntryUserManagementTimeInterval>("Interval");
            type.Create();

            var registered = Assert.IsType<CPLLCSDKEntityTypeInstance>(platform.Entity.TypeReferences["entry:Schedule"]);
            Assert.Equal((typeof(EntryUserManagementSchedule), DriverEntityValueType.Object), (registered.Type, registered.Definition.Type));
            // The ids and their order are expected to match EntryUserManagementAccessType as added
            // by AddEnumAvailableValues.
            Assert.Equal(new[] { "always", "weeklySchedule", "timeInterval", "never" }, registered.Definition.AvailableValues.Select(v => v.Id));
            var props = registered.Definition.Properties;
            // A plain string maps to a String value with no type reference, a list names its item
            // type by reference, and Interval carries only a TypeRef with no inline Type.
            Assert.Equal((null, DriverEntityValueType.String), (props["Label"].TypeRef, props["Label"].Type.Type));
            Assert.Equal((DriverEntityValueType.List, "mediaDevice:Connector"), (props["Connectors"].Type.Type, props["Connectors"].Type.ItemTypeRef));
            Assert.Equal("entryUserManagement:TimeInterval", props["Interval"].TypeRef);
            Assert.Null(props["Interval"].Type);

            type.Remove();
            // After Remove, the entity holds no type references.
            Assert.Empty(platform.Entity.TypeReferences);
        }

        [Fact]
        public void The_interlocked_list_holds_one_listed_button()
        {
            using var platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources());
            var device = new SOLNOTECListButtonsDevice { coverType = "shade" };
            device.buttons.AddRange(new[] { "Open", "Close", "Stop" });
            var list = new CPLLCSDKDeviceListInterlock(platform, device, "positions", 2);
            // Before any setMode call, the current value is the empty string.
            Assert.Equal(string.Empty, list.Current);

            list.setMode("Close");
            Assert.Equal("Close", list.Current);
            // The test expects neither the listed "Stop" nor the unlisted "Up" to replace "Close".
            list.setMode("Stop");
            list.setMode("Up");
            Assert.Equal("Close", list.Current);
        }
    }
}
