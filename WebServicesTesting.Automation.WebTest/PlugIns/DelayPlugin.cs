using System;
using System.Xml.XPath;
using System.ComponentModel;
using Microsoft.VisualStudio.TestTools.WebTesting;
using System.Threading;

namespace WebServicesTesting.Automation.WebTest.PlugIns
{
    /// <summary>
    /// Request plugin that pauses the test after each response it is attached to.
    /// </summary>
    [DisplayName("DelayPlugin")]
    [Description("TODO: Add a more detailed description of CachePlugin extraction rule.")]
    public class DelayPlugin : WebTestRequestPlugin
    {
        public DelayPlugin()
        {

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
            // The value is read in seconds from the "Delay" context entry, so "1.5" gives a
            // 1.5-second pause. A missing entry or a non-numeric value throws, and nothing here
            // catches it. The parse uses the current culture.
            var delayFromContext =  Convert.ToDouble(e.WebTest.Context["Delay"].ToString());
            Thread.Sleep(TimeSpan.FromSeconds(delayFromContext));
        }
    }
}
