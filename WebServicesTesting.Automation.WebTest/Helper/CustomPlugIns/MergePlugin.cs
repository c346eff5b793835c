/*
 * Sets each request's outcome after its response from the "Merge Validation" value that
 * MergeTwoServcResponseValidation stores in the context.
 */
using System;
using System.Xml.XPath;
using System.ComponentModel;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.Helper.CustomPlugIns
{
    [DisplayName("MergePlugin")]
    [Description("TODO: Add a more detailed description of MergePlugin extraction rule.")]
    public class MergePlugin : WebTestRequestPlugin
    {
        public MergePlugin()
        {

        }

        public override void PreRequest(object sender, PreRequestEventArgs e)
        {
        }

        public override void PostRequest(object sender, PostRequestEventArgs e)
        {
            var results = (e.WebTest.Context["Merge Validation"]).ToString();

            // true.ToString() gives "True", so both a bool true and the string "True" pass; the
            // match is case-sensitive.
            if (results.Equals(true.ToString()))
                e.Request.Outcome = Outcome.Pass;

            else e.Request.Outcome = Outcome.Fail;
        }
    }
}
