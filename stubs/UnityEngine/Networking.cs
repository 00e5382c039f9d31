// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest doing a real HTTP GET).
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// While the request runs, result reads Success here because Result has no InProgress
        /// member; Unity reports InProgress until done.
        /// </summary>
        public enum Result { Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerBuffer() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await client.GetAsync(url, cancel.Token))
                    {
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        if (!response.IsSuccessStatusCode)
                        {
                            error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                        result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    }
                }
                catch (Exception e)
                {
                    // Error text here is the .NET exception's message, not Unity's own
                    // connection-error wording.
                    error = e.InnerException?.Message ?? e.Message;
                    result = Result.ConnectionError;
                }
                operation.isDone = true;
            });
            return operation;
        }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }
}
