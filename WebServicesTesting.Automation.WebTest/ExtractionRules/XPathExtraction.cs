using System.Xml;
using System.Xml.XPath;
using Microsoft.VisualStudio.TestTools.WebTesting;
using System.ComponentModel;
using System;

namespace WebServicesTesting.Automation.WebTest.ExtractionRules
{
     public class XPathExtraction : ExtractionRule
     {
          string xPathExpression;
          [Description("XPath Expression to evaluate against the response")]
          public string XPathExpression
          {
               get { return xPathExpression; }
               set { xPathExpression = value; }
          }

          public override void Extract(object sender, ExtractionEventArgs e)
          {
               XmlDocument document = e.Response.XmlDocument;
               XmlNamespaceManager nsManager = new XmlNamespaceManager(document.NameTable);
               // Body is looked up under the envelope's own namespace, SOAP 1.1 or 1.2.
               nsManager.AddNamespace("soap", document.DocumentElement.NamespaceURI);
               System.Xml.XPath.XPathNavigator xp = document.CreateNavigator();

               XmlNode node = document.SelectSingleNode("//soap:Body", nsManager);
               // Only a default xmlns declared on Body's first child is mapped, to the prefix
               // "response"; XPathExpression must use that prefix for elements in this namespace.
               XmlAttribute nsAttribute = node.FirstChild.Attributes["xmlns"];
               string resourceNsUri = nsAttribute != null ? nsAttribute.Value : null;
               if (resourceNsUri != null && resourceNsUri.Length > 0)
               {
                    nsManager.AddNamespace("response", resourceNsUri);
                    //check for a default namespace being specified
               }
               // An expression that yields a number, string or boolean is not an iterator, so
               // iterator is null and the rule fails as for no result.
               XPathNodeIterator iterator = xp.Evaluate(xPathExpression, nsManager) as XPathNodeIterator;

               //store the context parameter for use later if we have it.
               if (iterator != null && iterator.Count > 0)
               {
                    string result = string.Empty;

                    while (iterator.MoveNext())
                    {
                         // The values of all matched nodes are joined with no separator; for
                         // example, "1" and "2" become "12".
                         result = result + iterator.Current.Value;
                    }
                    e.Success = true;
                    // A value from an earlier run, such as in a loop, is replaced.
                    e.WebTest.Context[this.ContextParameterName] = result;
               }
               else
               {
                    e.Success = false;
                    e.Message = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "No result for query: {0}", this.XPathExpression);
               }
          }

          public override string RuleName
          {
               get
               {
                    return "XPath Extraction Rule";
               }
          }
     }
}
