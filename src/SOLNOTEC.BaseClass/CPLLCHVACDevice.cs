/*
 * Abstract climate device holding the state a driver reports (power, mode, room temperature, fan
 * and louver), the choice tables and the heat, cool and auto set-point ranges, and declaring the
 * commands a concrete driver must carry out. ToString extends the base's ID:Name with that state.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A climate device: its state and the commands a driver carries out for it.
    /// </summary>
    public abstract class CPLLCHVACDevice : SOLNOTECBaseDevice
    {
        public bool isCentigrade { get; set; }
        public bool hasThermostat { get; set; }
        public bool hasSync { get; set; }
        public bool useSingleSetPoint { get; set; }
        public bool isOn { get; set; }
        public string currentMode { get; set; } = string.Empty;
        public double currentTemp { get; set; }
        /// <summary>
        /// Tells whether currentTemp holds a reading; when it does not, ToString prints "-" for the
        /// room.
        /// </summary>
        public bool hasCurrentTemp { get; set; }
        public string currentFanMode { get; set; } = string.Empty;
        public string currentSwing { get; set; } = string.Empty;

        /// <summary>Mode, fan speed and louver choices: the name the caller picks and the code it stands for.</summary>
        public Dictionary<string, string> modes { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> fanModes { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> swingModes { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Get-only, so each range object lives as long as the device and callers may keep a
        /// reference to it.
        /// </summary>
        public SOLNOTECRange heat { get; } = new SOLNOTECRange();
        public SOLNOTECRange cool { get; } = new SOLNOTECRange();
        public SOLNOTECRange auto { get; } = new SOLNOTECRange();

        public abstract void sendModeCommand(string mode);
        public abstract void setPower(bool on);
        public abstract void sendFanCommand(string command);
        public abstract void sendSwingCommand(string command);
        public abstract void setHeatTemp(double temp);
        public abstract void setCoolTemp(double temp);
        public abstract void setAutoTemp(double temp);
        public abstract void resetFilter();
        public abstract void sync();

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal point. For example, device 5 named Hall
            // in cool mode with no reading starts "5:Hall;Mode:cool;Room:-;Heat:".
            return string.Format(CultureInfo.InvariantCulture, "{0};Mode:{1};Room:{2};Heat:{3};Cool:{4};Auto:{5};Fan:{6};Swing:{7}",
                base.ToString(), currentMode, hasCurrentTemp ? currentTemp.ToString(CultureInfo.InvariantCulture) : "-",
                heat.value, cool.value, auto.value, currentFanMode, currentSwing);
        }
    }
}
