namespace WebServicesTesting.Automation.WebTest.Helper.CustomPlugIns
{
    using System;
    using System.ComponentModel;
    using Microsoft.VisualStudio.TestTools.WebTesting;

    /// <summary>
    /// Turns the "True"/"False" string left by a validation rule under ContextParam + "Validation"
    /// into the request outcome.
    /// </summary>
    [DescriptionAttribute("TODO: Add a more detailed description of OutcomePlugin extraction rule."), DisplayName( "OutcomePlugin")]
    public class OutcomePlugin : WebTestRequestPlugin
    {
        private string contextParam;

        /// <summary>
        /// Creates a new instance of OutcomePlugin.
        /// </summary>
        public OutcomePlugin()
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
            //getting the validation result which was set by the validation rules
            string status = e.WebTest.Context[ContextParam + "Validation"].ToString();

            // compare the previous condition and change the outcome of the request accordingly
            if(status.Equals(true.ToString()))
            {
                e.Request.Outcome = Outcome.Pass;
            }
            else
            {
                e.Request.Outcome = Outcome.Fail;
            }

        }
    }
}
