using System;
using System.IO;

namespace osu_common.Libraries.NetLib
{
    /// <summary>
    /// Fetches a URL as bytes. onFinish receives the bytes, or null together with the error.
    /// </summary>
    internal class DataNetRequest : NetRequest
    {
        internal delegate void RequestCompleteHandler(byte[] data, Exception error);

        internal event RequestCompleteHandler onFinish;

        private byte[] data;

        internal DataNetRequest(string url) : base(url)
        {
        }

        protected override void Execute()
        {
            using (MemoryStream body = new MemoryStream())
            {
                Transfer(body);
                data = body.ToArray();
            }
        }

        protected override void Finish(Exception error)
        {
            onFinish?.Invoke(error == null ? data : null, error);
        }
    }
}
