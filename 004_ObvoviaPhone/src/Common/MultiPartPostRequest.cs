/*
 * Builds a multipart form body by hand and posts it through the client HTTP stack while reporting
 * upload progress. BeginUpload sets up the request with a fresh boundary; in the request-stream
 * callback WriteBody writes the fields, the parts and the closing boundary, and only then is the
 * response requested. Both callbacks hand any exception to completed instead of throwing it.
 * WriteText encodes each header and separator as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Text;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// One part of a multipart upload: a form field when Parameter is set, else a file sent as
    /// the field "file".
    /// </summary>
    public class MultiPartPostPart
    {
        public KeyValuePair<string, string> Parameter { get; set; }

        public Stream FileStream { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// The file's content type; application/octet-stream when null.
        /// </summary>
        public string ContentType { get; set; }
    }

    /// <summary>
    /// Posts form fields and files as multipart form data through the client HTTP stack.
    /// </summary>
    public class MultiPartPostRequest
    {
        /// <summary>
        /// Posts values (may be null) and files to uri. progressChanged gets the percentage of the
        /// file bytes sent; completed gets the response stream, or the error (a WebException for
        /// an HTTP error).
        /// </summary>
        public void BeginUpload(Uri uri, string contentType, IDictionary<string, string> values,
                                IEnumerable<MultiPartPostPart> files,
                                Action<double> progressChanged, Action<AsyncResult<Stream>> completed)
        {
            // The boundary is "----" plus a GUID with no dashes, 36 characters in all.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            var request = WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = contentType + "; boundary=" + boundary;

            request.BeginGetRequestStream(requestResult =>
            {
                try
                {
                    // The stream is disposed before BeginGetResponse, so the body is complete when
                    // the response is requested.
                    using (Stream body = request.EndGetRequestStream(requestResult))
                    {
                        WriteBody(body, boundary, values, files, progressChanged);
                    }
                    request.BeginGetResponse(responseResult =>
                    {
                        try
                        {
                            WebResponse response = request.EndGetResponse(responseResult);
                            // The open response stream is handed on, and closing it is left to the
                            // caller.
                            completed(new AsyncResult<Stream>(response.GetResponseStream()));
                        }
                        catch (Exception ex)
                        {
                            completed(new AsyncResult<Stream>(ex));
                        }
                    }, null);
                }
                catch (Exception ex)
                {
                    // A failure while writing the body ends here, and no response is requested.
                    completed(new AsyncResult<Stream>(ex));
                }
            }, null);
        }

        private static void WriteBody(Stream body, string boundary, IDictionary<string, string> values,
                                      IEnumerable<MultiPartPostPart> files, Action<double> progressChanged)
        {
            // Only seekable streams are counted, from their current position: files of 10,000 and
            // 6,384 bytes give 16,384. A part with no stream adds nothing. When total is 0, no
            // progress is reported.
            long total = 0;
            foreach (var part in files)
            {
                if (part.FileStream != null && part.FileStream.CanSeek)
                {
                    total += part.FileStream.Length - part.FileStream.Position;
                }
            }

            // Fields from values are written before any part from files.
            if (values != null)
            {
                foreach (var field in values)
                {
                    WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                }
            }
            long sent = 0;
            var buffer = new byte[16384];
            foreach (var part in files)
            {
                // The default KeyValuePair has a null Key, which marks a file part. A part with a
                // Key is sent as a field, and its stream is ignored.
                if (part.Parameter.Key != null)
                {
                    WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + part.Parameter.Key + "\"\r\n\r\n" + part.Parameter.Value + "\r\n");
                    continue;
                }
                WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + part.FileName + "\"\r\n"
                                + "Content-Type: " + (part.ContentType ?? "application/octet-stream") + "\r\n\r\n");
                int read;
                // The content is copied 16 KB at a time. Because sent accumulates across all
                // files, the percentage covers the whole upload: a first read of 8,192 of 16,384
                // gives 50.
                while ((read = part.FileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    body.Write(buffer, 0, read);
                    sent += read;
                    if (progressChanged != null && total > 0)
                    {
                        progressChanged(100.0 * sent / total);
                    }
                }
                // CRLF ends the content before the next boundary line.
                WriteText(body, "\r\n");
            }
            // The trailing "--" marks the final boundary.
            WriteText(body, "--" + boundary + "--\r\n");
        }

        private static void WriteText(Stream body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}
