using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WebServicesTesting.Stubs.SoapService;

namespace WebServicesTesting.Tests
{
    [TestClass]
    public class WebTestHostTests
    {
        [TestMethod]
        public void Host_RunsTheSampleAgainstTheEchoService()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string sample = Path.GetTempFileName();
            File.WriteAllText(sample, File.ReadAllText("Sample.webtest").Replace("127.0.0.1:8090", "127.0.0.1:" + port));

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            using (new EchoService(port))
            {
                Console.SetOut(output);
                try
                {
                    WebTestHost.Program.Main(new[] { sample });
                }
                finally
                {
                    Console.SetOut(console);
                }
            }

            StringAssert.Contains(output.ToString(), "Outcome: Pass");
            StringAssert.Contains(output.ToString(), "Age = 30");
            StringAssert.Contains(output.ToString(), "ParamsValidation = True");
        }
    }
}
