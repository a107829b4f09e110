// Stand-in for a Sentinel EMS licence server, which can't be had here: it refuses every call
// with 403 Forbidden and a body that says what it got (method, path and query, Accept, Cookie, body).
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace EmsServer
{
    public static class EmsServer
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("EMS stand-in on http://127.0.0.1:" + args[0] + "/ems/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/ems/");
            listener.Start();
            new Thread(() => { while (listener.IsListening) Refuse(listener.GetContext()); }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Refuse(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            byte[] answer = Encoding.UTF8.GetBytes("<error>refused " + request.HttpMethod + " " + request.Url.PathAndQuery
                + " Accept=" + request.Headers["Accept"] + " Cookie=" + request.Headers["Cookie"] + " body=" + SecurityElement.Escape(body) + "</error>");
            // Every call is refused here, whatever its path, session or body; a real EMS server
            // answers valid ones.
            context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
