using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace osu_common.Libraries.Osz2
{
    /// <summary>
    /// Keeps one open MapPackage per file: TryOpen hands out the package already open for a path
    /// (as it was first opened) or opens it, and the package stays registered until it is
    /// closed. A thread can wait for a package to be closed through TryGetWaitHandle.
    /// </summary>
    internal static class Osz2Factory
    {
        private static readonly Dictionary<string, MapPackage> open = new Dictionary<string, MapPackage>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, AutoResetEvent> handles = new Dictionary<string, AutoResetEvent>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The package at path, or null when it cannot be opened (see the MapPackage constructor
        /// for the flags).
        /// </summary>
        internal static MapPackage TryOpen(string path, bool createIfNotFound = false, bool readOnly = false)
        {
            try
            {
                string key = Path.GetFullPath(path);
                lock (open)
                {
                    MapPackage package;
                    if (!open.TryGetValue(key, out package))
                    {
                        package = new MapPackage(key, null, createIfNotFound, readOnly);
                        open.Add(key, package);
                    }
                    return package;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static void CloseMapPackage(MapPackage package)
        {
            if (package != null)
                package.Close();
        }

        /// <summary>
        /// A handle that is set when the package open for path is closed, or null when none is
        /// open.
        /// </summary>
        internal static AutoResetEvent TryGetWaitHandle(string path)
        {
            string key;
            try
            {
                key = Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return null;
            }
            lock (open)
            {
                if (!open.ContainsKey(key))
                    return null;
                AutoResetEvent handle;
                if (!handles.TryGetValue(key, out handle))
                    handles.Add(key, handle = new AutoResetEvent(false));
                return handle;
            }
        }

        /// <summary>
        /// Called by MapPackage.Close: forgets the package and sets its handle.
        /// </summary>
        internal static void Release(MapPackage package)
        {
            lock (open)
            {
                string key = null;
                foreach (KeyValuePair<string, MapPackage> pair in open)
                {
                    if (pair.Value == package)
                    {
                        key = pair.Key;
                        break;
                    }
                }
                if (key == null)
                    return;
                open.Remove(key);
                AutoResetEvent handle;
                if (handles.TryGetValue(key, out handle))
                {
                    handles.Remove(key);
                    handle.Set();
                }
            }
        }
    }
}
