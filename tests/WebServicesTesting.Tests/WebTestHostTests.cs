/*
 * Checks end to end that the web test host keeps running after a request whose plugin throws. It
 * puts a failing request before the sample web test's requests, points every request at a local
 * echo service, runs the host's entry point with console output captured, and then checks that
 * output.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WebServicesTesting.Stubs.SoapService;

namespace WebServicesTesting.Tests
{
    [TestClass]
    public class WebTestHostTests
    {
        [TestMethod]
        public void Host_RunsTheSampleAgainstTheEchoService_AfterARequestWhosePluginThrows()
        {
            // Binding to port 0 lets the system pick a free port. It is released at once so the
            // echo service can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // a first request whose echoed reply is an error: the rule fails and OutcomePlugin throws
            string failing = "<WebTest>\n  <Request Url=\"http://127.0.0.1:8090/\"><Body>&lt;Error xmlns=\"http://tempuri.org/\"&gt;Service unavailable&lt;/Error&gt;</Body>" +
                "<Rule Type=\"WebServicesTesting.Automation.WebTest.ExtractionRules.ServiceReturnExtraction\" XPathExpression=\"age\" ContextParam=\"Age\" />" +
                "<Rule Type=\"WebServicesTesting.Automation.WebTest.Helper.CustomPlugIns.OutcomePlugin\" ContextParam=\"Age\" /></Request>";
            string sample = Path.GetTempFileName();
            // The opening tag is kept inside the failing text, so the sample stays well formed.
            // The later address rewrite also covers the injected request.
            File.WriteAllText(sample, File.ReadAllText("Sample.webtest").Replace("<WebTest>", failing).Replace("127.0.0.1:8090", "127.0.0.1:" + port));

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
                    // Restoring in finally keeps a throwing Main from leaving the console
                    // redirected.
                    Console.SetOut(console);
                }
            }

            StringAssert.Contains(output.ToString(), "OutcomePlugin: ");
            // Singleline lets the dot span lines, so a Fail outcome must come before a Pass one.
            StringAssert.Matches(output.ToString(), new Regex("Outcome: Fail.*Outcome: Pass", RegexOptions.Singleline));
            StringAssert.Contains(output.ToString(), "Age = 30");
            StringAssert.Contains(output.ToString(), "ParamsValidation = True");
        }
    }
}
