/*
 * Takes the part after the first '-' of each comma-separated item in the string stored under
 * ContextParam, joins those parts with ",", and compares the result with ParamValues, writing
 * "True" or "False" under ContextParam plus "Validation". A mismatch leaves IsValid unchanged;
 * exceptions set it false and copy their text into Message.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    [DisplayName("ParamValidation")]
    [Description("TODO: Add a more detailed description of 'ParamValidation' validation rule.")]
    public class ParamValidation : ValidationRule
    {
        private string contextParam;
        private string paramValues;

        public ParamValidation()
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

        public string ParamValues
        {
            get
            {
                return this.paramValues;
            }
            set
            {
                this.paramValues = value;
            }
        }

        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                // A non-string context value fails this cast and a null one fails at Split; both
                // end in the catch.
                var parammeterTobeValidated = (string)e.WebTest.Context[this.ContextParam];
                string[] paramter = null;
                string paramterType = null;
                string[] parameSetList = parammeterTobeValidated.Split(',');

                foreach (string s in parameSetList)
                {
                    // An item without '-' has no [1] element, so it throws and the rule becomes
                    // invalid. A '-' inside the value stays part of it.
                    paramter = s.Split('-', 2);
                    // Parts keep their own spaces: "a-int,b- text" builds "int, text," and the
                    // space before "text" must also appear in ParamValues.
                    paramterType = paramterType + paramter[1] + ",";
                }

                paramterType = paramterType.Substring(0, paramterType.Length - 1);

                // Only the ends of the whole string are trimmed, the match is case-sensitive, and
                // a null ParamValues throws into the catch.
                if (paramterType.Trim().Equals(this.paramValues.Trim()))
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
