/*
 * Validation rule whose Validate does nothing, so IsValid and Message on the event stay unchanged;
 * the Message property returns m_message, which this class never assigns.
 */
using System.ComponentModel;
using System.Data.SqlClient;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    [DisplayName("CacheValidation")]
    [Description("TODO: Add a more detailed description of 'CacheValidation' validation rule.")]
    public class CacheValidation : ValidationRule
    {
        string m_message;
        public CacheValidation()
        {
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
        }
    }

}
