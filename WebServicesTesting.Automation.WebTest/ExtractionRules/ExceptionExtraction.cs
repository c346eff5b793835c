using System;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
    /// <summary>
    /// Extraction rule that copies the SOAP fault text of a response into the context parameter
    /// named by ContextParam.
    /// </summary>
    [Description("TODO: Add a more detailed description of ExceptionExtraction extraction rule.")]
    [DisplayName("ExceptionExtraction")]
    public class ExceptionExtraction : ExtractionRule
    {

        [Description("If True, the extraction rule fails if not found.")]
        [DefaultValue(true)]
        private string contextParam;

        public ExceptionExtraction()
        {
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
                // The prefix "s" is bound to the namespace of the root element, so the Body and
                // Fault steps match whatever envelope namespace the response uses.
                nsmgr.AddNamespace("s", xmlDoc.DocumentElement.NamespaceURI);
                // The faultstring step has no prefix, so it matches only a faultstring element
                // with no namespace. A response without a fault yields null, and the next line
                // then throws into the catch.
                XmlNode nodes = xmlDoc.SelectSingleNode("//s:Body//s:Fault//faultstring", nsmgr);
                e.WebTest.Context[this.ContextParam] = nodes.InnerText;

            }
            catch (Exception exception)
            {
                // Every error, including a missing fault, marks the extraction as unsuccessful.
                e.Message = String.Format(CultureInfo.CurrentCulture, "{0}[{1}] Exception: {2}", "ExtractionRule1", ContextParameterName, exception.Message.ToString()); // Replace macros in string
                e.Success = false;

            }

        }
    }
}
