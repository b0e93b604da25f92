// Stand-in for UnityEngine.Networking.UnityWebRequest: a real HTTP POST through HttpWebRequest,
// sent (blocking) by SendWebRequest, which hands back an operation that is already done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string url;
        readonly byte[] body;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        UnityWebRequest(string url, byte[] body)
        {
            this.url = url;
            this.body = body;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData.data);
        }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Proxy = null;
                // The timeout is fixed here at ten seconds (HttpWebRequest counts it in
                // milliseconds), unlike UnityWebRequest, whose default timeout of 0 means no
                // limit.
                request.Timeout = 10000;
                request.ContentType = "application/x-www-form-urlencoded";
                foreach (KeyValuePair<string, string> header in headers)
                    request.Headers[header.Key] = header.Value;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                Read((HttpWebResponse)request.GetResponse());
            }
            catch (WebException e) when (e.Response != null)
            {
                Read((HttpWebResponse)e.Response);
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        void Read(HttpWebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                downloadHandler.text = reader.ReadToEnd();
            isHttpError = (int)response.StatusCode >= 400;
        }

        /// <summary>
        /// Dispose frees nothing in this stub, unlike Unity, whose Dispose releases the request's
        /// native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }
}
