using System;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.ComponentModel;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.PlugIns
{
    /// <summary>
    /// Request plugin that sets the request's Pass or Fail outcome by comparing three saved context
    /// values once the response arrives.
    /// </summary>
    [DisplayName("CacheOutcomePlugin")]
    [Description("TODO: Add a more detailed description of ExceptionPlugin extraction rule.")]
    public class CacheOutcomePlugin : WebTestRequestPlugin
    {
        private string contextParam1;
        private string contextParam2;
        private string contextParam3;

        public CacheOutcomePlugin()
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

        public string ContextParam3
        {
            get
            {
                return this.contextParam3;
            }
            set
            {
                this.contextParam3 = value;
            }
        }

        /// <summary>
        /// Called before the web test request is sent to the server.
        /// </summary>
        /// <remarks>
        /// This event allows you to modify, inspect, or record information
        /// about the request prior to it being sent to the server.
        /// </remarks>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        public override void PreRequest(object sender, PreRequestEventArgs e)
        {
        }

        /// <summary>
        /// Called after response is received from web server.
        /// </summary>
        /// <remarks>
        /// This event allows you to inspect, record, or modify the request
        /// after the response to the request is received.
        /// </remarks>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        public override void PostRequest(object sender, PostRequestEventArgs e)
        {
            string exceptionMessage;

            try
            {

                // Fails when the value under ContextParam1 differs from ContextParam2, and passes
                // only when it matches ContextParam2 but differs from ContextParam3. Equals is
                // object equality, so a string "5" and an int 5 count as different. A missing key
                // in ContextParam1 makes the call throw and fail the request.
                if (!((e.WebTest.Context[this.ContextParam1]).Equals(e.WebTest.Context[this.ContextParam2])))
                {
                    e.Request.Outcome = Outcome.Fail;
                }

                else
                {
                    if (!((e.WebTest.Context[this.ContextParam1]).Equals(e.WebTest.Context[this.ContextParam3])))
                    { e.Request.Outcome = Outcome.Pass; }

                    else
                        e.Request.Outcome = Outcome.Fail;

                }

            }
            catch (Exception exception)
            {
                // Any exception, such as a missing key in ContextParam1, fails the request.
                exceptionMessage = String.Format(CultureInfo.CurrentCulture, "{{ValidationRule1}} Exception: {0}", exception.Message.ToString()); // Replace macros in string
                e.Request.Outcome = Outcome.Fail;
            }
        }
    }
}
