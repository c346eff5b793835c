using System;
using System.Xml;
using System.ComponentModel;
using Microsoft.VisualStudio.TestTools.WebTesting;
using System.Globalization;

namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
    /// <summary>
    /// Extraction rule that stores the number of child nodes of a named response element.
    /// </summary>
    [DisplayName("RowCount")]
    [Description("TODO: Add a more detailed description of RowCount extraction rule.")]
    public class RowCountExtraction : ExtractionRule
    {

        private string xPathExpression;
        private string contextParam;

        public RowCountExtraction()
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

        public string ContextParam
        {
            get
            {
                return this.contextParam;
            }
            set
            {
                this.contextParam = value;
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
                XmlNode nodes = xmlDoc.SelectSingleNode("//s:Body", nsmgr);
                
                string xpath = null;
                // Same descent as in the return-value extraction: it follows last children from
                // Body until the qualified name equals XPathExpression or it reaches a leaf.
                while (nodes.HasChildNodes)
                {
                    xpath = nodes.Name;

                    if (xpath == xPathExpression)
                        break;

                    else
                        nodes = nodes.LastChild;
                }

               // ChildNodes also counts text nodes, so a leaf element that contains text gives 1.
               // With no element of that name on the path the extraction fails.
               if (nodes.Name != xPathExpression)
                   throw new XmlException("No element " + xPathExpression + " found in the response");
                                   
                // The value is stored as an int, not as a string.
                e.WebTest.Context[this.ContextParam] = nodes.ChildNodes.Count;

            }
            catch (Exception exception)
            {
                e.Message = String.Format(CultureInfo.CurrentCulture, "{0}[{1}] Exception: {2}", "ExtractionRule1", ContextParameterName, exception.Message.ToString()); // Replace macros in string
                e.Success = false;

            }

        }
    }
}
