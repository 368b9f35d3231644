// Stand-in server: answers on this machine in place of the outside services that the libraries call
// (the SISS gateway, the MEF/SOGEI web services, the Veneto FHIR server). Not the real services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// One HTTP listener; each request goes to the handler, which answers status, content type and body.
    /// </summary>
    public class Server : IDisposable
    {
        public delegate int Handler(HttpListenerRequest request, string body, out string contentType, out string answer);

        private readonly HttpListener listener = new HttpListener();
        private readonly Handler handler;

        public string Url { get; }

        public Server(int port, Handler handler, string host = "127.0.0.1")
        {
            this.handler = handler;
            Url = "http://" + host + ":" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A port that no listener holds now
        /// </summary>
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string contentType = "text/plain", answer;
            int status;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                status = handler(context.Request, body, out contentType, out answer);
            }
            catch (Exception ex)
            {
                status = 500;
                answer = ex.Message;
            }
            var bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
