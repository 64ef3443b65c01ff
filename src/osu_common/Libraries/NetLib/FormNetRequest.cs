/*
 * Turns the fields added with AddField into a URL-encoded POST body, which is written while
 * Transfer creates the request and before it reads the response. Add every field before the
 * request is performed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace osu_common.Libraries.NetLib
{
    /// <summary>
    /// Posts form fields (application/x-www-form-urlencoded, UTF-8) to a URL and returns the
    /// response text as StringNetRequest does.
    /// </summary>
    internal class FormNetRequest : StringNetRequest
    {
        /// <summary>
        /// A list rather than a dictionary, so repeated names are all sent, in the order they were
        /// added.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        internal FormNetRequest(string url) : base(url)
        {
        }

        internal void AddField(string name, string value)
        {
            fields.Add(new KeyValuePair<string, string>(name, value));
        }

        protected override WebRequest CreateRequest()
        {
            StringBuilder form = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
            {
                // Pairs are joined by '&', e.g. ("a","1") and ("b","x y") give "a=1&b=x%20y".
                if (form.Length > 0)
                    form.Append('&');
                // A null value is sent as "name=".
                form.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? string.Empty));
            }
            byte[] body = Encoding.UTF8.GetBytes(form.ToString());

            WebRequest request = base.CreateRequest();
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // This is the count of UTF-8 bytes, which is larger than the character count when
            // there are non-ASCII characters.
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return request;
        }
    }
}
