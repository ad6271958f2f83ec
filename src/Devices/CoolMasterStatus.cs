using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// One status line of a unit.
    /// </summary>
    public class CoolMasterStatus
    {
        #region Attributes

        /// <summary>unit ID</summary>
        public string UID { get; private set; }

        /// <summary>true when the unit is on</summary>
        public bool isOn { get; private set; }

        /// <summary>temperature to set - see isCelsius</summary>
        public double Set { get; private set; }

        /// <summary>current room temperature - see isCelsius</summary>
        public double Room { get; private set; }

        /// <summary>true = Degrees are in Celsius, otherwise Fahrenheit</summary>
        public bool isCelsius { get; private set; }

        /// <summary>fan speed token</summary>
        public string Speed { get; private set; }

        /// <summary>mode token</summary>
        public string Mode { get; private set; }

        /// <summary>unit fault code</summary>
        public string Failure { get; private set; }

        /// <summary>filter needs attention</summary>
        public bool Filter { get; private set; }

        /// <summary>demand flag</summary>
        public bool Demand { get; private set; }

        /// <summary>Mode tokens of the gateway.</summary>
        public const string modeCool = "cool";
        public const string modeHeat = "heat";
        public const string modeAuto = "auto";
        public const string modeDry = "dry";
        public const string modeFan = "fan";
        /// <summary>One more mode token, shown as Heat.</summary>
        public const string modeDryMx = "drymx";

        /// <summary>Louver reply of a unit without louvers.</summary>
        public const string louverNone = "none";

        /// <summary>Fan-speed codes and their names.</summary>
        public static readonly Dictionary<string, string> cSpeeds = new Dictionary<string, string>
        {
            { "7", "Auto" },
            { "6", "High" },
            { "5", "Med" },
            { "4", "Low" },
            { "3", "Quiet" },
            { "1", "Silent" }
        };

        /// <summary>Louver positions and their codes.</summary>
        public static readonly Dictionary<string, string> cLouvers = new Dictionary<string, string>
        {
            { "AUTO", "2" },
            { "SWING", "6" },
            { "HI", "4" },
            { "MED", "5" },
            { "LOW", "3" },
            { "OFF", "1" }
        };

        #endregion Attributes

        #region Parsing

        /// <summary>Unit ID token of a status line.</summary>
        private static readonly Regex cLineRx = new Regex(@"^[0-9]+\.[0-9]+$");

        public override string ToString()
        {
            return string.Format("{0} {1} SET={2:0.0}{3} ROOM={4:0.0} SPEED={5} MODE={6} FAIL={7} FILTER={8} DEMAND={9}",
                UID, isOn ? "ON" : "OFF", Set, isCelsius ? "C" : "F", Room, Speed, Mode, Failure, Filter ? "Yes" : "No", Demand ? 1 : 0);
        }

        /// <summary>One status line - NULL if the line does not hold a valid unit status.</summary>
        public static CoolMasterStatus Parse(string line)
        {
            if (String.IsNullOrEmpty(line))
                return null;
            // Tabs and repeated spaces are treated as a single separator.
            string[] tokens = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // The ID must be digits '.' digits, so a status line's ID has no line prefix, unlike
            // props IDs such as "L1.05".
            if (tokens.Length < 8 || !cLineRx.IsMatch(tokens[0]))
                return null;

            bool isCelsius; double set, room;
            // The scale comes from the set point; the room value's own suffix is parsed but not
            // kept.
            if (!TryDegrees(tokens[2], out set, out isCelsius) || !TryDegrees(tokens[3], out room, out bool roomCelsius))
                return null;

            CoolMasterStatus status = new CoolMasterStatus();
            status.UID = tokens[0];
            status.isOn = tokens[1].Equals("ON", StringComparison.OrdinalIgnoreCase);
            status.Set = set;
            status.Room = room;
            status.isCelsius = isCelsius;
            status.Speed = tokens[4];
            status.Mode = tokens[5];
            status.Failure = tokens[6];
            // The filter field counts only "1" or upper-case "TRUE" as set.
            status.Filter = tokens[7] == "1" || tokens[7] == "TRUE";
            // The demand field is optional; with only eight tokens it is false.
            status.Demand = tokens.Length > 8 && tokens[8] == "TRUE";
            return status;
        }

        /// <summary>
        /// Degrees token by UOM suffix - number + C or F, nothing else.
        /// </summary>
        private static bool TryDegrees(string token, out double value, out bool isCelsius)
        {
            value = 0;
            isCelsius = true;
            // Needs at least one digit before the suffix, so "C" alone fails.
            if (String.IsNullOrEmpty(token) || token.Length < 2)
                return false;
            char uom = Char.ToUpperInvariant(token[token.Length - 1]);
            if (uom != 'C' && uom != 'F')
                return false;
            isCelsius = uom == 'C';
            // A comma decimal is turned into a point, so "22,5C" reads as 22.5.
            return Double.TryParse(token.Substring(0, token.Length - 1).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        #endregion Parsing

        #region Conversion

        /// <summary>Fan-speed code for a speed name</summary>
        /// <param name="speed">fan speed by name</param>
        public static string speedName(String speed)
        {
            // Unknown names come back unchanged, so a code passed in is sent as given; null comes
            // back as null.
            switch ((speed ?? string.Empty).ToLowerInvariant())
            {
                case "auto":
                    return "7";
                case "high":
                    return "6";
                case "med":
                    return "5";
                case "low":
                    return "4";
                case "quiet":
                    return "3";
                case "silent":
                    return "1";
                default:
                    return speed;
            }
        }

        /// <summary>Louver position name for a code</summary>
        /// <param name="value">specified louver by value</param>
        public static string louverName(String value)
        {
            foreach (KeyValuePair<string, string> kv in cLouvers)
            {
                // Matches codes exactly; an unknown code gives an empty string.
                if (kv.Value == value)
                    return kv.Key;
            }

            return string.Empty;
        }

        #endregion Conversion
    }
}
