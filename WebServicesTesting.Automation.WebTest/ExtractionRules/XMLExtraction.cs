/*
 * Parses the request's SOAP body and descends from its Body element through last children until it
 * reaches an element named XPathExpression or a node with no children. It writes that node's child
 * names and texts to the fixed context key "Parameter Passed", and their count to "Parameter
 * Count". ParameterExtraction also writes "Parameter Count", so whichever of the two runs later
 * leaves its count there. Exceptions of any kind fail the rule.
 */
namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
	using System;
	using System.ComponentModel;
	using System.Xml;
	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;


	/// <summary>
	/// Description of XMLExtraction.
	/// </summary>
	[ DisplayName("XMLExtraction"),
     Description("TODO: Add a more detailed description of ParameterExtraction extraction rule.")]
    public class XMLExtraction : ExtractionRule
    {
        //define the extraction rule parameters and provide a default values
        [DefaultValue(true), Description("If True, the extraction rule fails if not found.")]
        string xPathExpression;
        
        /// <summary>
        /// Creates a new instance of XMLExtraction.
        /// </summary>
        public XMLExtraction()
		{
		}

        public string XPathExpression
        {
           get { return xPathExpression; }
           set { xPathExpression = value; }
            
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
                // The cast throws when the request body is not a StringHttpBody, and the catch
                // turns that into a failed rule.
                StringHttpBody bodyValue = (StringHttpBody) e.Request.Body;
                string strBodyText = bodyValue.BodyString;

                
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(strBodyText);

                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
                namespaceManager.AddNamespace("s", doc.DocumentElement.NamespaceURI);
                
                XmlNode node = doc.SelectSingleNode("//s:Body", namespaceManager);

                string s;

                // Names are compared prefix included, and the Body element itself can match before
                // any step down.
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
                        // Each pair ends with a space, so children orderId=5 and qty=2 give
                        // "orderId - 5 qty - 2 " with a trailing space, and no children give "".
                        paramNameValue += paramList[i].Name + " - "+ paramList[i].InnerText.ToString() + " ";
                    }

                // The key is fixed, so the inherited ContextParameterName only appears in the
                // error message.
                e.WebTest.Context["Parameter Passed"] = paramNameValue;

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
