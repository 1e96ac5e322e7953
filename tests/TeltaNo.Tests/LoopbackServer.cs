using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TeltaNo.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 at a free port, answering one request at a time.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LoopbackServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Prefix);
            listener.Start();
        }

        public string Prefix { get; }

        public async Task<Seen> AnswerOnce(Action<HttpListenerContext> answer)
        {
            var context = await listener.GetContextAsync().ConfigureAwait(false);
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }
            var seen = new Seen { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, Headers = context.Request.Headers, Body = body };
            answer(context);
            context.Response.Close();
            return seen;
        }

        public void Dispose()
        {
            listener.Close();
        }

        internal sealed class Seen
        {
            public string Method;
            public string Path;
            public NameValueCollection Headers;
            public string Body;
        }
    }
}
