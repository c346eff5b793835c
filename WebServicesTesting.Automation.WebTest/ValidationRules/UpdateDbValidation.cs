/*
 * Checks that the values a service reported under ContextParam match what Query now reads through
 * ConnString, and records "True" or "False" under ContextParam plus "Validation". The database
 * side joins every trimmed cell of every row with ", "; the service side takes the part after the
 * first '-' of each comma-separated item, trims it and joins the same way. The strings must match
 * exactly, case included; only exceptions make IsValid false.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.WebTesting;
using System.Data;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    [Description("TODO: Add a more detailed description of 'UpdateDbValidation' validation rule.")]
    [DisplayName("UpdateDbValidation")]
    public class UpdateDbValidation : ValidationRule
    {
        private string contextParam;
        private string connString;
        private string query;

        public UpdateDbValidation()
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
                // Only the first table of the DataSet is compared.
                DataTable dt = ds.Tables[0];
                string dbRow = null;

                foreach (DataRow row in dt.Rows)
                {
                    foreach (DataColumn col in dt.Columns)
                    {
                        // Cells run row by row, left to right, so rows ("1", "Ann") and ("2",
                        // "Bo") give "1, Ann, 2, Bo, " and the service list must hold all four
                        // values in that order.
                        dbRow = dbRow + row[col].ToString().Trim() + ", ";
                    }
                }

                // Removes the trailing ", "; an empty result leaves dbRow null and the call throws
                // into the catch.
                dbRow = dbRow.Substring(0, dbRow.Length - 2);

                // The context value must be a string; any other type fails the cast and a null
                // fails at Split.
                var serviceParammeter = (string)e.WebTest.Context[this.ContextParam];
                string[] paramter = null;
                string serviceRow = null;
                string[] parameSetList = serviceParammeter.Split(',');

                foreach (string s in parameSetList)
                {
                    paramter = s.Split('-', 2);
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
