/*
 * Pins the status-line and properties-line parsers to sample lines: which forms they accept, which
 * give null, and how speeds, louvers and modes are named.
 */
using SOLNOTEC.Devices;
using Xunit;

namespace CoolMaster.Tests
{
    public class ParseTests
    {
        [Fact]
        public void Status_lines_parse_by_the_gateway_rules()
        {
            // Tabs and runs of spaces both separate fields, and a comma decimal reads as a point,
            // so 22,5 gives 22.5. isCelsius is expected true here even though the room value ends
            // in F.
            var status = CoolMasterStatus.Parse("1.05\tON  22,5C 24.0F High cool E3 TRUE TRUE");
            Assert.Equal(("1.05", true, 22.5, 24.0, true), (status.UID, status.isOn, status.Set, status.Room, status.isCelsius));
            Assert.Equal(("High", "cool", "E3", true, true), (status.Speed, status.Mode, status.Failure, status.Filter, status.Demand));

            var plain = CoolMasterStatus.Parse("1.05 OFF 70F 71F Low heat none true");
            // A lowercase true in the filter field reads as false, and a missing demand field as
            // false.
            Assert.Equal((false, false, false, false), (plain.isOn, plain.isCelsius, plain.Filter, plain.Demand));

            // Each line gives null for a different reason: an L prefix on the id, only seven
            // fields, a K scale, or a temperature with no digits.
            Assert.Null(CoolMasterStatus.Parse("L1.05 ON 22C 24C High cool none 0"));
            Assert.Null(CoolMasterStatus.Parse("1.05 ON 22C 24C High cool none"));
            Assert.Null(CoolMasterStatus.Parse("1.05 ON 22K 24C High cool none 0"));
            Assert.Null(CoolMasterStatus.Parse("1.05 ON C 24C High cool none 0"));

            // speedName maps a name to its gateway number and returns an unknown value unchanged.
            // louverName returns an empty string for an unknown code.
            Assert.Equal("6", CoolMasterStatus.speedName("HIGH"));
            Assert.Equal("9", CoolMasterStatus.speedName("9"));
            Assert.Equal("SWING", CoolMasterStatus.louverName("6"));
            Assert.Equal(string.Empty, CoolMasterStatus.louverName("9"));
        }

        [Fact]
        public void Props_lines_parse_for_single_units_of_line_one()
        {
            var props = CoolMasterProps.Parse("L1.05 | null | visible:no | cool,dry,auto | low,high");
            // A null name reads as empty and visible:no as false. The commas are removed from the
            // mode and speed lists, which come back spaced exactly as the expected strings show.
            Assert.Equal(("L1.05", string.Empty, false, " cooldryauto ", " lowhigh"), (props.UID, props.Name, props.Visible, props.Modes, props.Speeds));
            Assert.Null(CoolMasterProps.Parse("L2.05 | Hall | visible:yes | cool | low"));
            Assert.Null(CoolMasterProps.Parse("L1.* | All | visible:yes | cool | low"));
            Assert.Null(CoolMasterProps.Parse("L1.05 | Hall | visible:yes | cool"));

            Assert.False(CoolMasterProps.hasMode(props.Modes, CoolMasterStatus.modeHeat));
            // hasMode is expected to match "heat" inside the joined text "cfheat". An empty list
            // matches nothing.
            Assert.True(CoolMasterProps.hasMode("cfheat", CoolMasterStatus.modeHeat));
            Assert.True(CoolMasterProps.hasMode(props.Modes, CoolMasterStatus.modeAuto));
            Assert.False(CoolMasterProps.hasMode(string.Empty, CoolMasterStatus.modeCool));
        }
    }
}
