/*
 * Runs Query over a connection built from ConnString, fills a DataSet, and stores "True" under
 * ContextParam + "Validation" when the first table has no rows, or "False" when it has any. Any
 * exception from connecting, querying or reading the table skips the store and marks the rule
 * invalid with the exception message.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.WebTesting;
using System.Data;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    /// <summary>
    /// Validation rule that stores "True" when a SQL query returns no rows in its first result set,
    /// for checking a delete.
    /// </summary>
    [Description("TODO: Add a more detailed description of 'DeleteDbValidation' validation rule.")]
    [DisplayName("DeleteDbValidation")]
    public class DeleteDbValidation : ValidationRule
    {
        /// <summary>
        /// Key prefix for the result, so "Order" stores its result under "OrderValidation".
        /// </summary>
        private string contextParam;
        private string connString;
        private string query;

        public DeleteDbValidation()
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

        public string ConnString
        {
            get
            {
                return this.connString;
            }
            set
            {
                this.connString = value;
            }
        }

        public string Query
        {
            get
            {
                return this.query;
            }
            set
            {
                this.query = value;
            }
        }

        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                using SqlConnection sqlConnection1 = new SqlConnection(this.ConnString);
                sqlConnection1.Open();
                SqlDataAdapter cmd = new SqlDataAdapter(this.Query, sqlConnection1);
                DataSet ds = new DataSet();
                cmd.Fill(ds);
                DataTable dt = ds.Tables[0];
                // A query that returns no result set at all makes Tables[0] throw, and the rule
                // becomes invalid instead of storing "False".
                var rowCount = dt.Rows.Count;

                // One remaining row is enough to store "False". Row contents are never inspected,
                // and the rule stays valid either way.
                if (rowCount == 0)
                {
                    e.WebTest.Context[this.ContextParam + "Validation"] = "True";
                }

                else
                {
                    e.WebTest.Context[this.ContextParam + "Validation"] = "False";
                }


            }
            catch (Exception exception)
            {
                // The doubled braces are format escapes, so the message begins with the literal
                // text {ValidationRule1}.
                e.Message = String.Format(CultureInfo.CurrentCulture, "{{ValidationRule1}} Exception: {0}", exception.Message.ToString()); // Replace macros in string
                e.IsValid = false;

            }
        }
    }

}
