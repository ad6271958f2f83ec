using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    /// <summary>A queued gateway command and the reply gathered for it.</summary>
    public class PendingCommand
    {
        /// <summary>Command line as sent, without the line end; null only marks a place in the queue.</summary>
        public string Sent;

        /// <summary>Called with success and the reply lines once the command finished.</summary>
        public Action<bool, List<string>> Completed;

        /// <summary>Reply lines before the closing OK or error line.</summary>
        public List<string> Reply { get; } = new List<string>();

        /// <summary>The gateway answered OK.</summary>
        public bool Ok;
    }
}
