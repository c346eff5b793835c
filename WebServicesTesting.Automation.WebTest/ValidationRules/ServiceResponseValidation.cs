namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
    using System.Xml.XPath;

	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;

	/// <summary>
	/// Compares a context value with Expected and records the result under ContextParam +
	/// "Validation".
	/// </summary>
	[ DisplayName("ServiceResponseValidation"), 
    Description("TODO: Add a more detailed description of 'ServiceReturnValidation' validation rule.")]
	public class ServiceResponseValidation : ValidationRule
	{
        // This validation rule will validate the response from webservice with 
        // the context parameter provided by the user
        // The failure and success condition is store as "contextParamName+Validation" into the
        // testing context.

        string contextParam;
        string expected;
        string m_message;

		public ServiceResponseValidation()
		{
		}

        public string ContextParam
        {
            get { return contextParam; }
            set { contextParam = value; }

        }
        
        public string Expected
        {
           get { return expected; }
           set { expected = value; }
            
        }
               
        /// <summary>
        /// Gets the output message for this validation rule.
        /// </summary>
       
        public string Message 
        {
            // m_message is never assigned here, so this always returns null.
            get { return m_message;} 
        }


        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A ValidationEventArgs object that contains the event data.</param>
        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {

                // get the context param
                string contextparam = e.WebTest.Context[contextParam].ToString();
                
                // compare the context param with the expected value

                if (contextparam.Equals(Expected))
                 {
                    // A boolean is stored, not a string. Its ToString gives "True", which still
                    // matches OutcomePlugin.
                    e.WebTest.Context[ContextParam + "Validation"] = true;
                   
                 } 
                else 
                {
                    e.WebTest.Context[ContextParam + "Validation"] = false;
                }
            }
            catch (Exception ex)
            {
                e.Message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                 "ValidationRule1 Exception: {0}", ex.Message.ToString());
                e.IsValid = false;
            }
        }
	}
}
