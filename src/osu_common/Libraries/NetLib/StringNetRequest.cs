using System;
using System.IO;
using System.Text;

namespace osu_common.Libraries.NetLib
{
    /// <summary>
    /// Fetches a URL as UTF-8 text. onFinish receives the text, or an empty string together with
    /// the error.
    /// </summary>
    internal class StringNetRequest : NetRequest
    {
        internal delegate void RequestCompleteHandler(string result, Exception error);

        internal event RequestCompleteHandler onFinish;

        private string result = string.Empty;

        internal StringNetRequest(string url) : base(url)
        {
        }

        /// <summary>
        /// Performs the request on the calling thread and returns the text (empty on failure).
        /// </summary>
        internal string BlockingPerform()
        {
            Perform();
            return result;
        }

        protected override void Execute()
        {
            using (MemoryStream body = new MemoryStream())
            {
                Transfer(body);
                result = Encoding.UTF8.GetString(body.ToArray());
            }
        }

        protected override void Finish(Exception error)
        {
            if (error != null)
                result = string.Empty;
            onFinish?.Invoke(result, error);
        }
    }
}
