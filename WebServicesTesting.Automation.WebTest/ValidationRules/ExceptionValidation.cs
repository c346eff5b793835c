/*
 * Compares the text stored in the context under ContextParam with ErrorMsg by ordinal,
 * case-sensitive equality. It writes "True" or "False" back under that same key, replacing the
 * compared value. ExceptionPlugin reads a key of this kind and passes the request only on "True".
 */
namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;

	[ DisplayName("ExceptionValidation"), 
    Description("TODO: Add a more detailed description of 'ExceptionValidation' validation rule.")]
	public class ExceptionValidation : ValidationRule
	{
		string contextParam;
        string errorMsg;

		public ExceptionValidation()
		{
		}

        public string ContextParam
        {
           get { return contextParam; }
           set { contextParam=value; }
            
        }
        

        public string ErrorMsg
        {
           get { return errorMsg; }
           set { errorMsg=value; }
            
        }
        

        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A ValidationEventArgs object that contains the event data.</param>
        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                // compare the context param with the expected value
                
                if (((string)e.WebTest.Context[ContextParam]).Equals(errorMsg))
                 {
                    // Because the key is overwritten, running the rule again compares "True" or
                    // "False" against ErrorMsg rather than the original text.
                    e.WebTest.Context[ContextParam] = "True";
                   
                 } 
                else 
                {
                    e.WebTest.Context[ContextParam] = "False";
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
