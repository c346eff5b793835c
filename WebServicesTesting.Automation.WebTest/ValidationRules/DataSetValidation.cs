/*
 * Checks a SOAP response against a database: it walks from the response's Body element to the
 * element named XPathExpression and reads each child element as a row, with each grandchild's text
 * as a cell in a string grid. It loads the first result set of Query over ConnString into a second
 * grid of the same size and compares the two cell by cell. The outcome goes to the context as
 * "True" or "Fail" under ContextParam + "Validation", the key OutcomePlugin reads, and it passes
 * only on "True". An exception instead sets IsValid to false with its message.
 */
namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
	using System;
	using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
	using System.Globalization;
	using System.Xml;
	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;

	[ DescriptionAttribute( "TODO: Add a more detailed description of 'DataSetValidation' validation rule." ),
    DisplayName( "DataSetValidation" ) ]
    public class DataSetValidation : ValidationRule
    {
        #region | Private members |
        string xPathExpression;
        string connString;
        string query;
        string contextParam;
        #endregion

        public DataSetValidation()
        {
        }
       
        public string XPathExpression
        {
           get { return xPathExpression; }
           set { xPathExpression = value; }
            
        }
        

        public string ConnString
        {
           get { return connString; }
           set { connString=value; }
            
        }
        

        public string Query
        {
           get { return query; }
           set {query=value; }
            
        }
        

        
        public string ContextParam
        {
           get { return contextParam; }
           set { contextParam=value; }
            
        }
        

        /// <summary>
        /// Compares the data in the web service response with the rows returned by the query.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A ValidationEventArgs object that contains the event data.</param>
        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {

                // get the response xml
                System.Xml.XmlDocument responseBody = e.Response.XmlDocument;
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(responseBody.NameTable);
                namespaceManager.AddNamespace("s", responseBody.DocumentElement.NamespaceURI);
                XmlNode node = responseBody.SelectSingleNode("//s:Body", namespaceManager);

                // get the node matching to the xpath expression

                string s;

                // Descends through last children only and stops at a node named XPathExpression or
                // at one with no children.
                while (node.HasChildNodes)
                {
                   s = node.Name;
                   if (s == this.xPathExpression)
                  { break;}

                   node = node.LastChild;
                 }
                
                //parent node
                XmlNodeList parentList = node.ChildNodes;
                
                // get the child nodes from the xpath passed
                XmlNode parentNode=null;
                XmlNode childList = null;
                string[,] parent=null; 
                int parentCount = 0;
                string[] parentColName = null;

              
                // Rows are the matched node's children in document order; a child with no children
                // of its own leaves its row of the grid null.
                int parentTotalCount = parentList.Count;
                for (int i = 0; i < parentTotalCount; i++)
                {
                    
                    parentNode = parentList[i];
           
                    //child node
                   {
                if (parentNode.ChildNodes.Count > 0)
                   {
                    // Grid width comes from the first row alone. Orders > Order(Id, Name),
                    // Order(Id, Name) gives a 2 by 2 grid, and a later row with three cells throws
                    // IndexOutOfRangeException into the catch.
                    if (i==0)
                    {
                       childList = parentList.Item(i);
                       parentCount = childList.ChildNodes.Count;
                       // initialize string array for column names
                       parentColName =new string[parentCount];
                       parent = new string[parentTotalCount,parentCount];
                    } 
                    
                    // take the data only if it has child nodes

                    int j = 0;
                    foreach (XmlNode childNode in parentNode)
                    {
                        
                        parent[i,j++] = childNode.InnerText;
                    }

                    

                }
                }
                }
                // The database grid takes the response's dimensions, so a query returning more
                // rows or columns throws into the catch. Fewer rows leave null cells that match
                // only rows the response also left null.
                string[,] underTest = new string[parentTotalCount,parentCount];

                // prepare the data set for validation

                //connection and adapter to a data table
                using SqlConnection conn = new SqlConnection(ConnString);
                // The using declaration disposes the connection when the method leaves, by return
                // or by exception.
                conn.Open();
                SqlDataAdapter dacus = new SqlDataAdapter(Query, conn);
                DataSet dscus = new DataSet();
                dacus.Fill(dscus);
                // Only the first result set is compared; a query that returns none throws here.
                DataTable dtCus = dscus.Tables[0];
                
                //initialise indices to read values into a 2 dimensional object
                int row = 0;
                int col = 0;
                foreach (DataRow dr in dtCus.Rows)
                {
                    foreach (DataColumn dc in dtCus.Columns)
                    {
                        // Database values are trimmed and DBNull becomes an empty string, but
                        // response text is not trimmed, so " Ann " from the response never equals
                        // "Ann".
                        underTest[row, col++] = dr[dc].ToString().Trim();
                    }
                    col = 0;
                    row++;
                }

                // Validate the web service response with the data
                
                bool isValid = true;
                for (int r = 0; r < parentTotalCount; r++)
                {
                    for (int c = 0; c < parentCount;c++)
                    {
                        // String != compares ordinally and case-sensitively; one differing cell is
                        // enough for "Fail", though every cell is still visited.
                        if(parent[r,c]!=underTest[r,c])
                       {
                        isValid = false;
                        }
                    }
              }  

                if (isValid!=false)
                {
                    // The success path leaves e.IsValid untouched; only the catch changes it.
                    e.WebTest.Context[ContextParam + "Validation"] = "True";

                } 
                else 
                {
                    e.WebTest.Context[ContextParam + "Validation"] = "Fail";
                }
            }
            catch (Exception ex)
            {
                e.Message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                 "ValidationRule1 Exception: {0}", ex.Message.ToString());
                e.IsValid = false;
            }
        }
    }
}
