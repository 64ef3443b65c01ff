using System;
using System.IO;

namespace osu_common.Libraries.NetLib
{
    /// <summary>
    /// Downloads a URL into a file. The body goes to the path with ".part" appended and replaces
    /// the file at the path only once it is complete, so a failed download leaves an existing
    /// file alone. onFinish receives the path, and the error when the download failed.
    /// </summary>
    internal class FileNetRequest : NetRequest
    {
        internal delegate void RequestCompleteHandler(string path, Exception error);

        internal event RequestCompleteHandler onFinish;

        private readonly string path;

        internal FileNetRequest(string path, string url) : base(url)
        {
            this.path = path;
        }

        protected override void Execute()
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            string partial = path + ".part";
            try
            {
                using (FileStream file = File.Create(partial))
                    Transfer(file);
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(partial, path);
            }
            finally
            {
                if (File.Exists(partial))
                    File.Delete(partial);
            }
        }

        protected override void Finish(Exception error)
        {
            onFinish?.Invoke(path, error);
        }
    }
}
