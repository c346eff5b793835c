/*
 * Joins the context values under ContextParam1 and ContextParam2 with a single space and checks
 * the result against Expected, storing the bool outcome under "Merge Validation" for MergePlugin
 * to turn into the request outcome. A mismatch is recorded only there and leaves IsValid
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    [DisplayName("MergeTwoServcResponseValidation")]
    [Description("TODO: Add a more detailed description of 'MergeTwoServcResponseValidation' validation rule.")]
    public class MergeTwoServcResponseValidation : ValidationRule
    {
        /// <summary>
        /// m_message is never assigned in this class, so Message returns null.
        /// </summary>
        string m_message, contextParam1, contextParam2, expected;
        public MergeTwoServcResponseValidation()
        {
        }

        public string ContextParam1
        {
            get
            {
                return this.contextParam1;
            }
            set
            {
                this.contextParam1 = value;
            }
        }

        public string ContextParam2
        {
            get
            {
                return this.contextParam2;
            }
            set
            {
                this.contextParam2 = value;
            }
        }

        public string Expected
        {
            get
            {
                return this.expected;
            }
            set
            {
                this.expected = value;
            }
        }

        public string Message
        {
            get
            {
                return m_message;
            }
        }

        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                {
                    // Values "Ann" and "Lee" give "Ann Lee"; a null context value throws at
                    // ToString and makes the rule invalid.
                    var result = (e.WebTest.Context[contextParam1]).ToString() + " " + (e.WebTest.Context[contextParam2]).ToString();

                    // Exact, case-sensitive comparison; a null Expected throws here instead of
                    // failing the match.
                    if (expected.Equals(result))
                    {
                        // Stored as a bool, unlike the "True" and "False" strings of the other
                        // rules; MergePlugin compares its text with "True".
                        e.WebTest.Context["Merge Validation"] = true;
                    }

                    else
                    {
                        e.WebTest.Context["Merge Validation"] = false;
                    }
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
