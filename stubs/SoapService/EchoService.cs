// Stand-in for the web service under test: a loopback HTTP listener that answers every POST with
// the request body it received (an echo), so that a web test runs end to end with no outside
// service. Start it by hand: dotnet run --project stubs/SoapService -- PORT
using System;
using System.Net;
using System.Threading;

namespace WebServicesTesting.Stubs.SoapService
{
    public class EchoService : IDisposable
    {
        private HttpListener listener = new HttpListener();

        /// <summary>
        /// Starts answering at http://127.0.0.1:PORT/.
        /// </summary>
        public EchoService(int port)
        {
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Start();
            Thread serve = new Thread(this.Serve);
            serve.IsBackground = true;
            serve.Start();
        }

        public static void Main(string[] args)
        {
            using (EchoService service = new EchoService(int.Parse(args[0])))
            {
                Console.WriteLine("SOAP service stand-in echoing POSTs at http://127.0.0.1:" + args[0] + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                context.Response.ContentType = context.Request.ContentType;
                context.Request.InputStream.CopyTo(context.Response.OutputStream);
                context.Response.Close();
            }
        }
    }
}
