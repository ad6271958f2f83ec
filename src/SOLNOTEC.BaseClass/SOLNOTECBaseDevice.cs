/*
 * Plain holder of a discovered device's identity and status, plus callbacks for console text and
 * exceptions; ToString gives ID:Name, which derived classes extend.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A device a driver discovers.
    /// </summary>
    public class SOLNOTECBaseDevice
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// The key under which CPLLCSDKPlatform records paired devices and by which the host's
        /// callbacks name them.
        /// </summary>
        public string ID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string URL { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public bool isAvailable { get; set; }
        public bool isInitialized { get; set; }

        public override string ToString()
        {
            return ID + ":" + Name;
        }
    }
}
