// Example host: does the web test engine's part for the rules and plug-ins of this project. It runs
// a small .webtest file: for each request, the plug-ins' PreRequest, a POST of the body (text/xml)
// to the URL, the extraction rules, the validation rules, the plug-ins' PostRequest; then it
// prints each rule's result, the outcome and the context. A rule or plug-in that throws fails its
// request.
// Run: dotnet run --project examples/WebTestHost -- FILE.webtest
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.WebTesting;
using WebServicesTesting.Automation.WebTest.ExtractionRules;

namespace WebTestHost
{
    public class Program
    {
        public static void Main(string[] args)
        {
            XDocument file = XDocument.Load(args[0]);
            WebTest webTest = new WebTest();
            foreach (XElement entry in file.Root.Elements("Context"))
            {
                webTest.Context[(string)entry.Attribute("Name")] = (string)entry.Attribute("Value");
            }
            using (HttpClient client = new HttpClient())
            {
                foreach (XElement element in file.Root.Elements("Request"))
                {
                    Run(client, webTest, element);
                }
            }
        }

        private static void Run(HttpClient client, WebTest webTest, XElement element)
        {
            WebTestRequest request = new WebTestRequest((string)element.Attribute("Url"));
            request.Body = new StringHttpBody();
            request.Body.BodyString = (string)element.Element("Body");
            request.Body.ContentType = "text/xml";

            // Rules are made by type name from the rules' assembly; every other attribute sets the
            // string property of that name.
            Assembly rulesAssembly = typeof(ServiceReturnExtraction).Assembly;
            List<object> rules = new List<object>();
            foreach (XElement ruleElement in element.Elements("Rule"))
            {
                object rule = rulesAssembly.CreateInstance((string)ruleElement.Attribute("Type"));
                foreach (XAttribute attribute in ruleElement.Attributes().Where(a => a.Name != "Type"))
                {
                    rule.GetType().GetProperty(attribute.Name.LocalName).SetValue(rule, attribute.Value);
                }
                rules.Add(rule);
            }

            Console.WriteLine("Request " + request.Url);
            RunPlugins(rules, request, plugin => plugin.PreRequest(webTest, new PreRequestEventArgs(webTest, request)));

            WebTestResponse response = new WebTestResponse("");
            try
            {
                StringContent content = new StringContent(request.Body.BodyString, Encoding.UTF8, request.Body.ContentType);
                HttpResponseMessage reply = client.PostAsync(request.Url, content).Result;
                response = new WebTestResponse(reply.Content.ReadAsStringAsync().Result);
                Console.WriteLine("  HTTP " + (int)reply.StatusCode);
                if (!reply.IsSuccessStatusCode)
                {
                    request.Outcome = Outcome.Fail;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("  HTTP call failed: " + exception.GetBaseException().Message);
                request.Outcome = Outcome.Fail;
            }

            foreach (ExtractionRule rule in rules.OfType<ExtractionRule>())
            {
                ExtractionEventArgs e = new ExtractionEventArgs(webTest, request, response);
                try
                {
                    rule.Extract(webTest, e);
                }
                catch (Exception exception)
                {
                    e.Success = false;
                    e.Message = exception.Message;
                }
                Console.WriteLine("  " + rule.RuleName + ": Success=" + e.Success + " " + e.Message);
                if (!e.Success)
                {
                    request.Outcome = Outcome.Fail;
                }
            }
            foreach (ValidationRule rule in rules.OfType<ValidationRule>())
            {
                ValidationEventArgs e = new ValidationEventArgs(webTest, request, response);
                try
                {
                    rule.Validate(webTest, e);
                }
                catch (Exception exception)
                {
                    e.IsValid = false;
                    e.Message = exception.Message;
                }
                Console.WriteLine("  " + rule.RuleName + ": IsValid=" + e.IsValid + " " + e.Message);
                if (!e.IsValid)
                {
                    request.Outcome = Outcome.Fail;
                }
            }

            RunPlugins(rules, request, plugin => plugin.PostRequest(webTest, new PostRequestEventArgs(webTest, request)));
            Console.WriteLine("  Outcome: " + request.Outcome);
            foreach (KeyValuePair<string, object> entry in webTest.Context)
            {
                Console.WriteLine("  " + entry.Key + " = " + entry.Value);
            }
        }

        /// <summary>
        /// Calls each plug-in; one that throws is reported and fails its request, and the run goes on.
        /// </summary>
        private static void RunPlugins(List<object> rules, WebTestRequest request, Action<WebTestRequestPlugin> call)
        {
            foreach (WebTestRequestPlugin plugin in rules.OfType<WebTestRequestPlugin>())
            {
                try
                {
                    call(plugin);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("  " + plugin.GetType().Name + ": " + exception.Message);
                    request.Outcome = Outcome.Fail;
                }
            }
        }
    }
}
