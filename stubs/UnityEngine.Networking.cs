// Stand-in for UnityEngine.Networking. There is no network here: a request reaches the game
// server's stand-in (GameServer.cs) where that serves its address, and otherwise ends as a network
// error.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }
        public string method { get; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            return headers.TryGetValue(name, out string value) ? value : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string body = uploadHandler?.data == null ? string.Empty : Encoding.UTF8.GetString(uploadHandler.data);
            if (GameServer.TryHandle(this, body, out long status, out string answer))
            {
                responseCode = status;
                if (downloadHandler != null)
                {
                    downloadHandler.data = Encoding.UTF8.GetBytes(answer);
                }
            }
            else
            {
                isNetworkError = true;
                error = "Cannot resolve destination host";
            }
            // The request is already done when SendWebRequest returns. Unity's request runs over
            // later frames, and its operation reports isDone only when it ends.
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        /// <summary>Unity frees the request's native memory here; this one holds none.</summary>
        public void Dispose()
        {
        }
    }
}
