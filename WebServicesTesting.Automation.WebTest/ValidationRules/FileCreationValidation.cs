/*
 * Checks only whether a file exists at FilePath and records "True" or "False" in the context under
 * ContextParam + "Validation". OutcomePlugin reads that key and passes the request only on "True".
 */
namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Globalization;
	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;

	[ DescriptionAttribute( "TODO: Add a more detailed description of 'FileCreationValidation' validation rule." ),
    DisplayName( "FileCreationValidation" ) ]
    public class FileCreationValidation : ValidationRule
    {
        string filePath;
        string contextParam; 

        public FileCreationValidation()

        {
        }
           
        public string FilePath
        {
           get { return filePath; }
           set { filePath = value; }
            
        }
        

        
        public string ContextParam
        {
           get { return contextParam; }
           set { contextParam = value; }
            
        }
        

        /// <summary>
        /// Checks whether the file at FilePath exists.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A ValidationEventArgs object that contains the event data.</param>
        public override void Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                // File.Exists returns false rather than throwing for a null, empty or malformed
                // path, or for one the process lacks permission to see, so all of these record
                // "False".
                if(File.Exists(FilePath))
                {
                    // A null ContextParam concatenates to the bare key "Validation", so every rule
                    // left without one writes the same key.
                    e.WebTest.Context[ContextParam + "Validation"] = "True";
                }
                else
                {
                    e.WebTest.Context[ContextParam + "Validation"] = "False";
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
