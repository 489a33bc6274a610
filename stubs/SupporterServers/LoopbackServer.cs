// Part of the stand-ins for the servers the manager calls (Patreon, the Ko-fi licence server):
// answers HTTP requests on 127.0.0.1 at the port it is given, one request at a time.
using System;
using System.Net;
using System.Threading.Tasks;

namespace SupporterServers
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();

        protected LoopbackServer(int port)
        {
            Url = $"http://127.0.0.1:{port}";
            _Listener.Prefixes.Add(Url + "/");
            _Listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The address to point the manager's setting at, without a trailing slash.
        /// </summary>
        public string Url { get; }

        protected abstract void Answer(HttpListenerRequest request, HttpListenerResponse response);

        private async Task Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _Listener.GetContextAsync();
                }
                catch (Exception) when (!_Listener.IsListening)
                {
                    return;
                }

                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }
    }
}
