using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A climate device as the host sees it: the host's commands reach the device's own methods and
    /// the host reads the device's state through it.
    /// </summary>
    public class CPLLCSDKPairedHVAC
    {
        public const string cCategory = "climate";

        private readonly Action<string> console;

        public CPLLCSDKPairedHVAC(CPLLCSDKPlatform owner, CPLLCHVACDevice device, bool hasConsole)
        {
            Device = device;
            console = hasConsole ? owner.toConsole : (Action<string>)null;
        }

        public CPLLCHVACDevice Device { get; }

        public string UxCategory => cCategory;

        public void setMode(string mode) { log("mode " + mode); Device.sendModeCommand(mode); }

        public void setPower(bool on) { log("power " + on); Device.setPower(on); }

        /// <summary>The set point of the current mode, or the single set point.</summary>
        public void setSetPoint(double temp)
        {
            log("set point " + temp);
            if (Device.currentMode == "Heat" && !Device.useSingleSetPoint)
                Device.setHeatTemp(temp);
            else if (Device.currentMode == "Cool" && !Device.useSingleSetPoint)
                Device.setCoolTemp(temp);
            else
                Device.setAutoTemp(temp);
        }

        public void setFan(string fan) { log("fan " + fan); Device.sendFanCommand(fan); }

        public void setSwing(string swing) { log("swing " + swing); Device.sendSwingCommand(swing); }

        public void resetFilter() { log("filter reset"); Device.resetFilter(); }

        public void sync() { log("sync"); Device.sync(); }

        public override string ToString() { return Device.ToString(); }

        private void log(string text) { console?.Invoke($"CPLLCSDKPairedHVAC {Device.ID} {text}"); }
    }
}
