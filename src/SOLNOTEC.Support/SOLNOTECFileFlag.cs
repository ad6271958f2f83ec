/*
 * Tracks whether one file exists, using a FileSystemWatcher limited to name events. Start reports
 * the current state once; after that, every create, delete or rename re-checks the file and fires
 * onChanged only when the answer differs from the last one, so repeated events for one change give
 * one report.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Watches one flag file: onChanged tells whether it exists, at Start and whenever that changes.
    /// </summary>
    public class SOLNOTECFileFlag : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onChanged;

        private readonly string folder;
        private readonly string name;
        private readonly object locker = new object();
        private FileSystemWatcher watcher;
        private bool exists;

        public SOLNOTECFileFlag(string folder, string name)
        {
            this.folder = folder;
            this.name = name;
        }

        public void Start()
        {
            watcher = new FileSystemWatcher(folder, name) { NotifyFilter = NotifyFilters.FileName };
            watcher.Created += (s, e) => Check();
            watcher.Deleted += (s, e) => Check();
            watcher.Renamed += (s, e) => Check();
            // Events are enabled before the first read, so a change made during Start is still
            // seen.
            watcher.EnableRaisingEvents = true;
            lock (locker)
                exists = SOLNOTECFile.Exists(folder, name);
            onChanged?.Invoke(exists);
        }

        private void Check()
        {
            try
            {
                bool now = SOLNOTECFile.Exists(folder, name);
                // Comparing and storing under the lock makes two events racing over one change
                // report it once; the callbacks run outside the lock.
                lock (locker)
                {
                    if (now == exists)
                        return;
                    exists = now;
                }
                onConsole?.Invoke("SOLNOTECFileFlag " + name + " " + now);
                onChanged?.Invoke(now);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECFileFlag", e);
            }
        }

        public void Dispose()
        {
            watcher?.Dispose();
        }
    }
}
