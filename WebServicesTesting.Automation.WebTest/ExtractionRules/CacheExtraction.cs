/*
 * Reads a value out of an XML response and stores it in the web test context for later requests.
 * Extract walks down from the document element to an element whose name equals XPathExpression,
 * and saves its inner text under the key in ContextParam. If Delay is set, it is copied under the
 * fixed key "Delay". Any exception marks the rule as failed and sets a message.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Xml;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
    [DisplayName("CacheExtraction")]
    [Description("TODO: Add a more detailed description of CacheExtraction extraction rule.")]
    public class CacheExtraction : ExtractionRule
    {
        /// <summary>
        /// Compared by plain string equality with each node's Name, which includes any prefix (for
        /// example "s:Body"), so this holds an element name rather than an XPath.
        /// </summary>
        [DefaultValue(true)]
        [Description("If True, the extraction rule fails if not found.")]
        private string xPathExpression;
        /// <summary>
        /// Context key that receives the extracted text.
        /// </summary>
        private string contextParam;
        /// <summary>
        /// Kept as an unparsed string and copied to the context unchanged.
        /// </summary>
        private string delay;

        public CacheExtraction()
        {
        }

        public string XPathExpression
        {
            get
            {
                return xPathExpression;
            }

            set
            {
                xPathExpression = value;
            }
        }

        public string ContextParam
        {
            get
            {
                return contextParam;
            }

            set
            {
                contextParam = value;
            }
        }

        public string Delay
        {
            get
            {
                return delay;
            }

            set
            {
                delay = value;
            }
        }

        public override void Extract(object sender, ExtractionEventArgs e)
        {
            try
            {
                XmlDocument doc = e.Response.XmlDocument;
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
                namespaceManager.AddNamespace("s", doc.DocumentElement.NamespaceURI);

                XmlNode node = doc.DocumentElement;
                string nodeName = null;
                string nodeValue = null;

                // Only the last child is followed at each level, starting from the document
                // element (past any XML declaration), so a matching element on any other branch
                // is never reached. The loop stops at a node without children and never compares
                // that node's name, so only an element with children, such as its text, can match.
                while (node.HasChildNodes)
                {
                    nodeName = node.Name;
                    if (nodeName == this.xPathExpression)
                    {
                        nodeValue = node.InnerText;
                        break;
                    }
                    else
                    {
                        node = node.LastChild;
                    }
                }

                // When no element matches, nodeValue is still null, so the key is set to null and
                // overwrites any earlier value, while Success stays unchanged.
                e.WebTest.Context[this.ContextParam] = nodeValue;

                if (this.Delay != null)
                {
                    e.WebTest.Context["Delay"] = this.Delay;
                }
            }
            catch (Exception exception)
            {
                // Any exception in the steps above ends here, for example when the response has no
                // parsable XML body.
                e.Message = string.Format(
                    CultureInfo.CurrentCulture, "{0}[{1}] Exception: {2}", "ExtractionRule1", this.ContextParameterName, exception.Message.ToString());
                e.Success = false;
            }
        }
    }
}
