namespace WebServicesTesting.Automation.WebTest.PlugIns
{
    using System;
    using System.ComponentModel;
    using Microsoft.VisualStudio.TestTools.WebTesting;

    /// <summary>
    /// Passes the request when the context value under ContextParam is exactly "True", and fails it
    /// otherwise, mirroring the result into "Exception Validation".
    /// </summary>
    [ DisplayName("ExceptionPlugin"),
    Description("TODO: Add a more detailed description of ExceptionPlugin extraction rule.")]
    public class ExceptionPlugin : WebTestRequestPlugin
    {
        private string contextParam;

        /// <summary>
        /// Creates a new instance of ExceptionPlugin.
        /// </summary>
        public ExceptionPlugin()
        {
        }

        public string ContextParam
        {
            get { return contextParam; }
            set { contextParam = value; }

        }

        /// <summary>
        /// Called before every Request for  a given web test.
        /// </summary>
        /// <param name="sender">The web test that is starting the page.</param>
        /// <param name="e">A PreRequestEventArgs object that indicates the conditions of the request.</param>
        public override void PreRequest(object sender, PreRequestEventArgs e)
        {
        }

        /// <summary>
        /// Called after the request has been made, but before any result assembly.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A PostPageEventArgs object that indicates the conditions of the request.</param>
        public override void PostRequest(object sender, PostRequestEventArgs e)
        {
            try
            {
                // get the ContextParam from the context
                
                string isException = (string)e.WebTest.Context[contextParam];
                if (isException.Equals("True"))
                {
                    e.Request.Outcome = Outcome.Pass;
                    e.WebTest.Context["Exception Validation"] = "True";
                }
                else
                {
                    e.Request.Outcome = Outcome.Fail;
                    e.WebTest.Context["Exception Validation"] = "False";
                }
        }
            catch (Exception)
            {
                // A missing or non-text value fails the request like any other value.
                e.Request.Outcome = Outcome.Fail;
                e.WebTest.Context["Exception Validation"] = "False";
            }

        }
    }
}
