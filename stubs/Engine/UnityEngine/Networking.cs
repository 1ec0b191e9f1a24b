// Engine stand-in: web requests. file:// addresses and bare absolute paths read the file; http(s)
// goes over the network and fails as Unity does when it cannot connect.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient http = new HttpClient();

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandlerBuffer());
        }

        // A file is read at once and the request is done by the next frame; http(s) runs in the
        // background and is done on the frame after its answer.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Unity throws when one request is sent a second time; this stub starts another fetch
            // on the same object each time it is called.
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                Complete(Fetch(), operation, null);
                return operation;
            }
            SynchronizationContext frames = SynchronizationContext.Current;
            Task.Run(() => Complete(Fetch(), operation, frames));
            return operation;
        }

        void Complete(Task fetch, UnityWebRequestAsyncOperation operation, SynchronizationContext frames)
        {
            try
            {
                fetch.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, e is HttpRequestException h && h.InnerException is WebException w
                    && w.Status == WebExceptionStatus.NameResolutionFailure ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            void Done(object state)
            {
                isDone = true;
                operation.isDone = true;
            }
            if (frames != null)
                frames.Post(Done, null);
            else
                Done(null);
        }

        async Task Fetch()
        {
            byte[] data;
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                HttpResponseMessage response = await http.GetAsync(url);
                data = await response.Content.ReadAsByteArrayAsync();
                if ((int)response.StatusCode >= 400)
                {
                    // Unity still hands the body of an answer of 400 or higher to the download
                    // handler, so its data and text can be read; here the handler is never given
                    // that body and its data stays null.
                    Fail(Result.ProtocolError, "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    return;
                }
            }
            else
            {
                string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
                if (!File.Exists(path))
                    path = Uri.UnescapeDataString(path);
                data = File.ReadAllBytes(path);
            }
            if (downloadHandler != null && !downloadHandler.Receive(data))
            {
                Fail(Result.DataProcessingError, downloadHandler.failure);
                return;
            }
            result = Result.Success;
        }

        void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }

        /// <summary>
        /// Unity's Dispose releases the request's native resources and aborts a transfer still
        /// running; this stub does nothing.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        internal string failure;

        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal bool Receive(byte[] bytes)
        {
            data = bytes;
            return Process(bytes);
        }

        internal virtual bool Process(byte[] bytes)
        {
            return true;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override bool Process(byte[] bytes)
        {
            Texture2D decoded = new Texture2D(2, 2);
            if (!decoded.LoadImage(bytes))
            {
                failure = "Failed to decode the image";
                return false;
            }
            texture = decoded;
            return true;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerTexture)www.downloadHandler).texture;
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType type;

        /// <summary>
        /// Unity streams the clip when this is set; this stub keeps the value but always decodes
        /// the whole download at once.
        /// </summary>
        public bool streamAudio { get; set; }
        public AudioClip audioClip { get; private set; }

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            type = audioType;
        }

        internal override bool Process(byte[] bytes)
        {
            audioClip = AudioClip.Decode(bytes, type);
            failure = "Failed to decode the audio clip";
            return audioClip != null;
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandlerTexture());
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
