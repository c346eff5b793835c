/*
 * Compares the "name-value" list stored under ContextParam with the rows Query returns through
 * ConnString, writing "True" or "False" under ContextParam plus "Validation". Both sides are
 * reduced to values joined by ", " before an exact, case-sensitive comparison. A mismatch leaves
 * IsValid untouched; only an exception, such as a failed connection, an empty result or an item
 * without '-', sets IsValid false with the exception text in Message.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.WebTesting;
using System.Data;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    [Description("TODO: Add a more detailed description of 'DbInsertValidation' validation rule.")]
    [DisplayName("DbInsertValidation")]
    public class DbInsertValidation : ValidationRule
    {
        private string contextParam;
        private string connString;
        private string query;

        public DbInsertValidation()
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
                // Only the first result set is read; a query that returns none makes this throw.
                DataTable dt = ds.Tables[0];
                string dbRow = null;

                foreach (DataRow row in dt.Rows)
                {
                    foreach (DataColumn col in dt.Columns)
                    {
                        // Every column of every row is appended in order, trimmed and followed by
                        // ", ": a row (1, " Ann ") gives "1, Ann, ", and a second row continues
                        // the same string.
                        dbRow = dbRow + row[col].ToString().Trim() + ", ";
                    }
                }

                // Drops the final ", "; with no rows dbRow is still null and this call throws.
                dbRow = dbRow.Substring(0, dbRow.Length - 2);

                var serviceParammeter = (string)e.WebTest.Context[this.ContextParam];
                string[] paramter = null;
                string serviceRow = null;
                string[] parameSetList = serviceParammeter.Split(',');

                foreach (string s in parameSetList)
                {
                    // Splits at the first '-' only, so "Code-A-7" yields "A-7"; an item with no
                    // '-' has no [1] and throws.
                    paramter = s.Split('-', 2);
                    // Each value is trimmed, so "Id-1, Name-Ann" becomes "1, Ann", which matches
                    // the row above.
                    serviceRow = serviceRow + paramter[1].Trim() + ", ";
                }

                serviceRow = serviceRow.Substring(0, serviceRow.Length - 2);

                if (serviceRow.Equals(dbRow))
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
                e.Message = String.Format(CultureInfo.CurrentCulture, "{{ValidationRule1}} Exception: {0}", exception.Message.ToString()); // Replace macros in string
                e.IsValid = false;

            }
        }
    }

}
