using System;
using System.ComponentModel;
using System.Xml;
using Microsoft.VisualStudio.TestTools.WebTesting;
using System.Globalization;

namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
    /// <summary>
    /// Extraction rule that stores the text of a named response element, or of its children, in a
    /// context parameter.
    /// </summary>
    [DisplayName("ServiceResponseExtraction")]
    [Description("TODO: Add a more detailed description of ServiceReturnValue extraction rule.")]
    public class ServiceReturnExtraction : ExtractionRule
    {
        [Description("If True, the extraction rule fails if not found.")]
        [DefaultValue(true)]
        private string xPathExpression;
        private string contextParam;

        public ServiceReturnExtraction()
        { }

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
                // Walks down from Body, following only the last child at each level, until it
                // reaches an element whose qualified name equals XPathExpression or a leaf.
                // Sibling elements that are not last are never visited.
                while (nodes.HasChildNodes)
                {
                    xpath = nodes.Name;

                    // This is a plain name comparison, including any prefix, not an XPath
                    // evaluation.
                    if (xpath == XPathExpression)
                        break;

                    else
                         nodes = nodes.LastChild;
                }


                string returnValue = null;

                // If the stop node has children, their texts are joined with ",". For example
                // <a>1</a><b>2</b> gives "1,2". A leaf contributes its own text.
                if (nodes.HasChildNodes)
                {
                    XmlNodeList list = nodes.ChildNodes;
                    foreach (XmlNode s in list)
                        returnValue = returnValue + s.InnerText + ",";

                    returnValue = returnValue.Substring(0, returnValue.Length - 1);
                }

                else
                {
                    returnValue = nodes.InnerText;
                }

                // If no element matched, the value stored is the text of the deepest last
                // descendant.
                e.WebTest.Context[this.ContextParam] = returnValue;

            }
            catch (Exception exception)
            {
                e.Message = String.Format(CultureInfo.CurrentCulture, "{0}[{1}] Exception: {2}", "ExtractionRule1", ContextParameterName, exception.Message.ToString()); // Replace macros in string
                e.Success = false;

            }
            
        }
    }
}
