/*
 * Wraps a FileSystemWatcher that is built in the constructor but raises nothing until Start. Each
 * create, change, delete or rename becomes a SOLNOTECFileEvent split into folder, name, previous
 * name and a directory flag for onEvent. A watcher error, raised for example when its internal
 * buffer overflows, goes to onLost.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
    /// <summary>One change seen by a SOLNOTECFileWatcher.</summary>
    public class SOLNOTECFileEvent
    {
        public bool isDirectory;
        /// <summary>Folder of the entry, ending with '/'.</summary>
        public string folder;
        public string name;
        /// <summary>Name before a rename, otherwise empty.</summary>
        public string oldName = string.Empty;

        public override string ToString()
        {
            // For example, folder "/data/", name "b.txt" and oldName "a.txt" give "/data/b.txt
            // (was a.txt)", with " dir" appended for a directory.
            return folder + name + (oldName == string.Empty ? string.Empty : " (was " + oldName + ")") + (isDirectory ? " dir" : string.Empty);
        }
    }

    /// <summary>
    /// Reports entries created, changed, deleted or renamed in a folder (and its subfolders) whose
    /// names match a pattern; onLost when changes may have been missed.
    /// </summary>
    public class SOLNOTECFileWatcher : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<SOLNOTECFileEvent> onEvent;
        public Action onLost;

        private readonly FileSystemWatcher watcher;

        public SOLNOTECFileWatcher(string folder, string pattern, bool subfolders)
        {
            watcher = new FileSystemWatcher(folder, pattern)
            {
                IncludeSubdirectories = subfolders,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite
            };
            watcher.Created += (s, e) => Raise(e.FullPath, string.Empty);
            watcher.Changed += (s, e) => Raise(e.FullPath, string.Empty);
            watcher.Deleted += (s, e) => Raise(e.FullPath, string.Empty);
            // Only the old name is kept, not its path.
            watcher.Renamed += (s, e) => Raise(e.FullPath, Path.GetFileName(e.OldFullPath));
            watcher.Error += (s, e) =>
            {
                onConsole?.Invoke("SOLNOTECFileWatcher lost: " + e.GetException().Message);
                onLost?.Invoke();
            };
        }

        public void Start()
        {
            watcher.EnableRaisingEvents = true;
        }

        private void Raise(string path, string oldName)
        {
            try
            {
                onEvent?.Invoke(new SOLNOTECFileEvent
                {
                    isDirectory = Directory.Exists(path),
                    folder = Path.GetDirectoryName(path) + "/",
                    name = Path.GetFileName(path),
                    oldName = oldName
                });
            }
            catch (Exception e)
            {
                // Exceptions thrown by the onEvent handler also land here.
                onException?.Invoke("SOLNOTECFileWatcher", e);
            }
        }

        public void Dispose()
        {
            watcher.Dispose();
        }
    }
}
