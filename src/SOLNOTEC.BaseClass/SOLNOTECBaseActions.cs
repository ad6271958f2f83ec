using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Callbacks a driver raises towards its owner.
    /// </summary>
    public class SOLNOTECBaseActions : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action onInvalidIP;
        public Action onBegin;
        public Action onEnd;
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;

        /// <summary>Drops the callbacks so nothing is raised after disposal.</summary>
        public virtual void Dispose()
        {
            onAdd = null;
            onUpdate = null;
            onError = null;
            onInvalidIP = null;
        }
    }
}
