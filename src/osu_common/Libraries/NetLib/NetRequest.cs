using System;
using System.IO;
using System.Net;

namespace osu_common.Libraries.NetLib
{
    /// <summary>
    /// An HTTP request for a URL. Perform runs it on the calling thread; NetManager.AddRequest
    /// runs it on a worker thread. Either way onStart is raised when it begins, onUpdate after
    /// each received block (bytes so far, and the length the server announced or 0), and the
    /// subclass's onFinish exactly once at the end, with the exception when the request failed or
    /// was aborted. Handlers run on the thread that performs the request.
    /// </summary>
    internal abstract class NetRequest
    {
        internal delegate void RequestStartHandler();

        internal delegate void RequestUpdateHandler(object sender, long current, long total);

        internal event RequestStartHandler onStart;

        internal event RequestUpdateHandler onUpdate;

        private const int TimeoutMilliseconds = 30000;

        protected readonly string Url;

        private volatile bool aborted;

        private volatile WebRequest active;

        protected NetRequest(string url)
        {
            Url = url;
        }

        /// <summary>
        /// Stops the transfer. A request that has not finished yet then finishes with an error.
        /// </summary>
        internal void Abort()
        {
            aborted = true;
            WebRequest request = active;
            if (request != null)
                request.Abort();
        }

        /// <summary>
        /// Runs the request on the calling thread. A failure of the request goes to onFinish;
        /// an exception thrown by a handler reaches the caller.
        /// </summary>
        internal void Perform()
        {
            Exception error = null;
            try
            {
                onStart?.Invoke();
                Execute();
            }
            catch (Exception e)
            {
                error = e;
            }
            Finish(error);
        }

        /// <summary>
        /// Does the work, calling Transfer for the response body; throws on failure.
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// Raises onFinish with the result, or with the error when it is not null.
        /// </summary>
        protected abstract void Finish(Exception error);

        /// <summary>
        /// Makes the web request; a GET of the URL unless a subclass sends something.
        /// </summary>
        protected virtual WebRequest CreateRequest()
        {
            WebRequest request = WebRequest.Create(Url);
            request.Timeout = TimeoutMilliseconds;
            return request;
        }

        /// <summary>
        /// Sends the request and copies the response body into target, raising onUpdate.
        /// </summary>
        protected void Transfer(Stream target)
        {
            ThrowIfAborted();
            WebRequest request = CreateRequest();
            active = request;
            try
            {
                ThrowIfAborted();
                using (WebResponse response = request.GetResponse())
                using (Stream body = response.GetResponseStream())
                {
                    long total = Math.Max(0L, response.ContentLength);
                    long current = 0;
                    byte[] buffer = new byte[32768];
                    int read;
                    while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ThrowIfAborted();
                        target.Write(buffer, 0, read);
                        current += read;
                        onUpdate?.Invoke(this, current, total);
                    }
                }
            }
            finally
            {
                active = null;
            }
        }

        private void ThrowIfAborted()
        {
            if (aborted)
                throw new WebException("The request was aborted.", WebExceptionStatus.RequestCanceled);
        }
    }
}
