/*
 * Reads the web test request's string body as a SOAP envelope and walks down from its Body element
 * to the element whose name equals XPathExpression. It stores that element's children as "name -
 * text" pairs joined by ", " in the context under ContextParam, and their number under "Parameter
 * Count". Any failure on the way, from a non-string body to a missing Body element, lands in the
 * catch, which fails the rule.
 */
namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
	using System;
	using System.ComponentModel;
	using System.Xml;
	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;


	/// <summary>
	/// Description of ParameterExtraction.
	/// </summary>
	[ DisplayName("ParameterExtraction"),
     Description("TODO: Add a more detailed description of ParameterExtraction extraction rule.")]
    public class ParameterExtraction : ExtractionRule
    {
        //define the extraction rule parameters and provide a default values
        [DefaultValue(true), Description("If True, the extraction rule fails if not found.")]
        string xPathExpression;
        string contextParam;
        
        /// <summary>
        /// Creates a new instance of ParameterExtraction.
        /// </summary>
        public ParameterExtraction()
		{
		}

        /// <summary>
        /// Matched by exact ordinal equality against XmlNode.Name, which includes any prefix, so
        /// "m:GetOrder" and "GetOrder" are different names; the value is never evaluated as an
        /// XPath.
        /// </summary>
        public string XPathExpression
        {
           get { return xPathExpression; }
           set { xPathExpression = value; }
            
        }
        

        public string ContextParam
        {
           get { return contextParam; }
           set { contextParam = value; }
            
        }
        

        /// <summary>
        /// Extracts the parameter names and values from the request body.
        /// </summary>
        /// <param name="sender">The WebTest that is running.</param>
        /// <param name="e">ExtractionEventArgs for the plug-in.</param>
        public override void Extract(object sender, ExtractionEventArgs e)
		{
            try
            {
                StringHttpBody bodyValue = (StringHttpBody) e.Request.Body;
                string strBodyText = bodyValue.BodyString;

                
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml fetches no external DTD or entity the body refers to.
                doc.XmlResolver = null;
                doc.LoadXml(strBodyText);

                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
                // Binding "s" to the root element's own namespace lets //s:Body find the Body
                // under either SOAP envelope namespace, provided the root is the envelope.
                namespaceManager.AddNamespace("s", doc.DocumentElement.NamespaceURI);
                
                XmlNode node = doc.SelectSingleNode("//s:Body", namespaceManager);

                string s;

                // Only the last child is followed at each level. Example: Body > GetOrder >
                // (orderId=5, qty=2) with XPathExpression "GetOrder" stops at GetOrder and yields
                // "orderId - 5, qty - 2"; with no matching name the walk ends at a node with no
                // children and stores an empty string.
                while (node.HasChildNodes)
                {
                   s = node.Name;
                   if (s == this.xPathExpression)
                  { break;}

                   node = node.LastChild;
                 }

                
                int count = node.ChildNodes.Count;
                string paramNameValue = "";

                XmlNodeList paramList = node.ChildNodes;

                // pass the parameter count to the context
                e.WebTest.Context["Parameter Count"] = count;

                for(int i=0; i<count ; ++i)
                    {
                        paramNameValue += paramList[i].Name + " - "+ paramList[i].InnerText.ToString() + ", ";
                    }
                // Removes the final ", ". With zero children the string stays empty.
                paramNameValue = paramNameValue.Substring(0,Math.Max(0, paramNameValue.Length-2));
                
                // Assigning replaces any value stored under the same key by an earlier rule or
                // iteration.
                e.WebTest.Context[ContextParam] = paramNameValue;

            }
            
            catch (Exception ex)
            {
                e.Message = string.Format( System.Globalization.CultureInfo.CurrentCulture,
                    "{0}[{1}] Exception: {2}", "ExtractionRule1", this.ContextParameterName,  
                    ex.Message.ToString());
                e.Success = false;
            }
		}
	}
}
