// STAND-IN for the licence server, which is the vendor's and not part of this project. It listens
// on the address given as its argument (default http://127.0.0.1:8085/, the "LicenseServer"
// setting's default) and answers every request (activation or online check) with a refusal:
// <Response Code="101" /> (registration key not found). It issues no licence.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseServer
{
    public static class Program
    {
        public const string Refusal = "<Response Code=\"101\" />";

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
            Start(prefix);
            Console.WriteLine("Licence server stand-in at " + prefix + " (refuses every request); Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering at prefix (e.g. http://127.0.0.1:port/); Stop on the listener ends it.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    context.Request.InputStream.CopyTo(Stream.Null);
                    byte[] body = Encoding.UTF8.GetBytes(Refusal);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
