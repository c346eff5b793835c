using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

using Microsoft.VisualStudio.TestTools.WebTesting;
using System.Globalization;

namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
    /// <summary>
    /// Extraction rule that evaluates an XPath expression against a SOAP response and stores the
    /// joined text of the results, or a failure marker when nothing matches.
    /// </summary>
    [Description("TODO: Add a more detailed description of InvalidDataExtraction extraction rule.")]
    [DisplayName("InvalidDataExtraction")]
    public class InvalidDataExtraction : ExtractionRule
    {

        [Description("If True, the extraction rule fails if not found.")]
        [DefaultValue(true)]
        private string xPathExpression;

        public InvalidDataExtraction()
        { }

        [Description("XPath Expression to evaluate against the response")]
        public string XPathExpression
        {
            get
            {
                return this.xPathExpression;
            }
            set
            {
                this.xPathExpression = value;
            }

        }

        /// <summary>
        /// Called when data extraction is requested.
        /// </summary>
        /// <remarks>
        /// This derived class implements extraction by extending the parameterized
        /// extraction abstract base class. Parameterized data extraction
        /// provides a number of features such as support for non-unicode response.  
        /// The context parameters are set by the base class prior to
        /// calling this function and are restored by the base class following this function.
        /// </remarks>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        public override void Extract(object sender, ExtractionEventArgs e)
        {

            try
            {
                XmlDocument xmlDoc = e.Response.XmlDocument;
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("s", xmlDoc.DocumentElement.NamespaceURI);
                XPathNavigator navigator = xmlDoc.CreateNavigator();
                XmlNode nodes = xmlDoc.SelectSingleNode("//s:Body", nsmgr);
                // The first attribute of the first element in Body is taken as the namespace for
                // the "response" prefix. If that element has no attributes, this throws and the
                // extraction fails.
                string namespaceGbl = nodes.FirstChild.Attributes[0].Value;

                if (namespaceGbl != null && namespaceGbl.Length > 0)
                {
                    nsmgr.AddNamespace("response", namespaceGbl);
                }

                // The expression must return a node set. A number or string result leaves the
                // iterator null, which counts as no match.
                XPathNodeIterator iterator = navigator.Evaluate(xPathExpression, nsmgr) as XPathNodeIterator;
                if (iterator != null && iterator.Count > 0)
                {
                    string itervalue = string.Empty;

                    // Node values are joined with no separator, so "a" and "b" become "ab".
                    while (iterator.MoveNext())
                    {
                        itervalue += iterator.Current.Value;
                    }

                    e.Success = true;
                    // A value already under the name, such as from an earlier run, is replaced.
                    e.WebTest.Context[this.ContextParameterName] = itervalue;
                }
                else
                {
                    e.WebTest.Context[this.ContextParameterName] = "No Response From Service-Invalid Data";
                    // When nothing matches, the request is failed through its outcome while the
                    // extraction itself still succeeds.
                    e.Request.Outcome = Outcome.Fail;
                }
            }
            catch (Exception exception)
            {
                e.Message = String.Format(CultureInfo.CurrentCulture, "{0}[{1}] Exception: {2}", "ExtractionRule1", ContextParameterName, exception.Message.ToString()); // Replace macros in string
                e.Success = false;

            }

        }
    }
}
