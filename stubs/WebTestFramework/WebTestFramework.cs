// Stand-in for the web test engine's API (Microsoft.VisualStudio.TestTools.WebTesting), which no
// package serves. It holds only what the rules, plug-ins and examples/WebTestHost call; the host
// does the engine's part of sending requests and calling the rules.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.VisualStudio.TestTools.WebTesting
{
    /// <summary>
    /// Outcome of one request of a web test.
    /// </summary>
    public enum Outcome
    {
        Pass,
        Fail
    }

    /// <summary>
    /// Name-value store that the rules and plug-ins of one web test share. A missing name reads as
    /// null; Add throws when the name is already there.
    /// </summary>
    public class WebTestContext : Dictionary<string, object>
    {
        public new object this[string name]
        {
            get
            {
                object value;
                this.TryGetValue(name, out value);
                return value;
            }
            set
            {
                base[name] = value;
            }
        }
    }

    /// <summary>
    /// A running web test; its context lasts across its requests.
    /// </summary>
    public class WebTest
    {
        private WebTestContext context = new WebTestContext();

        public WebTestContext Context
        {
            get { return this.context; }
        }
    }

    /// <summary>
    /// Text body of a request.
    /// </summary>
    public class StringHttpBody
    {
        private string bodyString;
        private string contentType;

        public string BodyString
        {
            get { return this.bodyString; }
            set { this.bodyString = value; }
        }

        public string ContentType
        {
            get { return this.contentType; }
            set { this.contentType = value; }
        }
    }

    /// <summary>
    /// One request of a web test: the URL it is posted to, its body and its outcome.
    /// </summary>
    public class WebTestRequest
    {
        private string url;
        private StringHttpBody body;
        private Outcome outcome = Outcome.Pass;

        public WebTestRequest(string url)
        {
            this.url = url;
        }

        public string Url
        {
            get { return this.url; }
        }

        public StringHttpBody Body
        {
            get { return this.body; }
            set { this.body = value; }
        }

        public Outcome Outcome
        {
            get { return this.outcome; }
            set { this.outcome = value; }
        }
    }

    /// <summary>
    /// The response to a request; XmlDocument parses its body text.
    /// </summary>
    public class WebTestResponse
    {
        private string bodyString;
        private XmlDocument xmlDocument;

        public WebTestResponse(string bodyString)
        {
            this.bodyString = bodyString;
        }

        public XmlDocument XmlDocument
        {
            get
            {
                if (this.xmlDocument == null)
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.LoadXml(this.bodyString);
                    this.xmlDocument = document;
                }
                return this.xmlDocument;
            }
        }
    }

    /// <summary>
    /// What every event of a request hands on: the web test and the request.
    /// </summary>
    public abstract class WebTestEventArgs : EventArgs
    {
        private WebTest webTest;
        private WebTestRequest request;

        protected WebTestEventArgs(WebTest webTest, WebTestRequest request)
        {
            this.webTest = webTest;
            this.request = request;
        }

        public WebTest WebTest
        {
            get { return this.webTest; }
        }

        public WebTestRequest Request
        {
            get { return this.request; }
        }
    }

    public class PreRequestEventArgs : WebTestEventArgs
    {
        public PreRequestEventArgs(WebTest webTest, WebTestRequest request)
            : base(webTest, request)
        {
        }
    }

    public class PostRequestEventArgs : WebTestEventArgs
    {
        public PostRequestEventArgs(WebTest webTest, WebTestRequest request)
            : base(webTest, request)
        {
        }
    }

    /// <summary>
    /// What a rule gets besides the request: the response, and a message it may leave.
    /// </summary>
    public abstract class RuleEventArgs : WebTestEventArgs
    {
        private WebTestResponse response;
        private string message;

        protected RuleEventArgs(WebTest webTest, WebTestRequest request, WebTestResponse response)
            : base(webTest, request)
        {
            this.response = response;
        }

        public WebTestResponse Response
        {
            get { return this.response; }
        }

        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }
    }

    public class ExtractionEventArgs : RuleEventArgs
    {
        private bool success = true;

        public ExtractionEventArgs(WebTest webTest, WebTestRequest request, WebTestResponse response)
            : base(webTest, request, response)
        {
        }

        public bool Success
        {
            get { return this.success; }
            set { this.success = value; }
        }
    }

    public class ValidationEventArgs : RuleEventArgs
    {
        private bool isValid = true;

        public ValidationEventArgs(WebTest webTest, WebTestRequest request, WebTestResponse response)
            : base(webTest, request, response)
        {
        }

        public bool IsValid
        {
            get { return this.isValid; }
            set { this.isValid = value; }
        }
    }

    /// <summary>
    /// A rule that reads the response and stores what it finds in the context.
    /// </summary>
    public abstract class ExtractionRule
    {
        private string contextParameterName;

        public string ContextParameterName
        {
            get { return this.contextParameterName; }
            set { this.contextParameterName = value; }
        }

        public virtual string RuleName
        {
            get { return this.GetType().Name; }
        }

        public abstract void Extract(object sender, ExtractionEventArgs e);
    }

    /// <summary>
    /// A rule that checks a request and its response.
    /// </summary>
    public abstract class ValidationRule
    {
        public virtual string RuleName
        {
            get { return this.GetType().Name; }
        }

        public abstract void Validate(object sender, ValidationEventArgs e);
    }

    /// <summary>
    /// A plug-in called before and after each request it is attached to.
    /// </summary>
    public abstract class WebTestRequestPlugin
    {
        public virtual void PreRequest(object sender, PreRequestEventArgs e)
        {
        }

        public virtual void PostRequest(object sender, PostRequestEventArgs e)
        {
        }
    }
}

namespace Microsoft.VisualStudio.TestTools.WebTesting.Rules
{
    /// <summary>
    /// Keeps this namespace in the assembly, so that the project's "using ...WebTesting.Rules;"
    /// lines compile unchanged.
    /// </summary>
    internal class RulesNamespace
    {
    }
}
