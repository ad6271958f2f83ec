using System;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Static unit properties - one props reply line per unit, captured while priming.
    /// </summary>
    public class CoolMasterProps
    {
        public const string cDefaultModes = "cdfha";
        public const string cDefaultSpeeds = "lmha";

        #region Attributes

        /// <summary>gateway ID, e.g. "L1.05"</summary>
        public string UID { get; private set; }

        /// <summary>Unit name.</summary>
        public string Name { get; private set; }

        /// <summary>Unit is visible.</summary>
        public bool Visible { get; private set; }

        /// <summary>Supported modes, e.g. "cdfha".</summary>
        public string Modes { get; private set; }

        /// <summary>Supported fan speeds, e.g. "lmha".</summary>
        public string Speeds { get; private set; }

        #endregion Attributes

        #region Parsing

        /// <summary>
        /// Parse one unit line - otherwise NULL.
        /// Expects:
        /// "L1.05 | Boss Office   | visible:yes | cool,dry,fan,heat,auto | low,med,high,auto"
        /// </summary>
        public static CoolMasterProps Parse(string line)
        {
            if (String.IsNullOrEmpty(line))
                return null;
            string[] tokens = line.Split('|');
            if (tokens.Length < 5)
                return null;

            string uid = tokens[0].Trim();
            // Rejects anything outside line L1 and the "L1.*" wildcard row, so only single units
            // get props.
            if (!uid.StartsWith("L1") || uid.IndexOf('.') < 0 || uid == "L1.*")
                return null;

            string name = tokens[1].Trim();
            CoolMasterProps props = new CoolMasterProps();
            props.UID = uid;
            props.Name = (name == "null") ? string.Empty : name;
            // Anything other than "visible:no" counts as visible, including an empty field.
            props.Visible = tokens[2].Trim() != "visible:no";
            // Only commas are removed; spaces inside the field are kept.
            props.Modes = tokens[3].Replace(",", string.Empty);
            props.Speeds = tokens[4].Replace(",", string.Empty);
            return props;
        }

        /// <summary>True when the mode list holds the mode.</summary>
        public static bool hasMode(string modes, string mode)
        {
            if (String.IsNullOrEmpty(modes))
                return false;
            // The h in "auto" would give a false match for heat, so auto is removed first:
            // "cfauto" has no heat.
            if (mode == "heat")
                return modes.Replace("auto", string.Empty).IndexOf('h') >= 0;
            // Other modes match as substrings, so a one-letter code matches within any longer word
            // holding it.
            return modes.IndexOf(mode, StringComparison.Ordinal) >= 0;
        }
        #endregion
    }
}
