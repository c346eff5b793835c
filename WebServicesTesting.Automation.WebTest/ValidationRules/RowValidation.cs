/*
 * Runs Query over ConnString, counts the rows of the first result set and compares that count with
 * the number stored in the context under ContextParam. It writes "True" or "False" under
 * ContextParam + "Validation" for OutcomePlugin. With ContextParam set to "Parameter Count", which
 * the extraction rules fill, it checks a request's parameter count against the query's row count.
 */
namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Data;
    using System.Data.SqlClient;
	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;

	[ DescriptionAttribute( "TODO: Add a more detailed description of 'RowValidation' validation rule." ),
    DisplayName( "RowValidation" ) ]
    public class RowValidation : ValidationRule
    {
        private string connString;
        private string query;
        private string contextParam;
        
        public RowValidation()
        {
        }

        public string ConnString
        {
           get { return connString; }
           set { connString = value; }
            
        }
        

        public string Query
        {
           get { return query; }
           set { query = value; }
            
        }
        

        
        public string ContextParam
        {
           get { return contextParam; }
           set { contextParam = value; }
            
        }
        

        /// <summary>
        /// Compares the number of rows returned by the query with the count held in the context.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A ValidationEventArgs object that contains the event data.</param>
        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                //connection and adapter to a data table
                using SqlConnection conn = new SqlConnection(ConnString);
                conn.Open();
                SqlDataAdapter dacus = new SqlDataAdapter(Query, conn);
                DataSet dscus = new DataSet();
                dacus.Fill(dscus);
                // A query with no result set throws here, and the catch marks the rule invalid.
                DataTable dtCus = dscus.Tables[0];
                //Row count metrics
                int rowCount = dtCus.Rows.Count;
                // Convert.ToInt32 turns a null value into 0 and parses strings such as "3", so a
                // stored null matches an empty result; text that is not a number throws
                // FormatException into the catch.
                int contextvariable = System.Convert.ToInt32(e.WebTest.Context[ContextParam]);
		        // Example: three rows with a stored 3 give "True", and three rows with a stored
		        // "4" give "False".
		        if (contextvariable == rowCount)
                 {
                    e.WebTest.Context[ContextParam + "Validation"] = "True";
                   
                 } 
                else 
                {
                    e.WebTest.Context[ContextParam + "Validation"] = "False";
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
