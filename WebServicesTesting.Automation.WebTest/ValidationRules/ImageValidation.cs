/*
 * Declares a validation rule with one setting, ImagePath; Validate returns without reading it and
 * without changing the context or the event arguments.
 */
namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
	using System.ComponentModel;
	using Microsoft.VisualStudio.TestTools.WebTesting;
	using Microsoft.VisualStudio.TestTools.WebTesting.Rules;
	

	[ DescriptionAttribute( "TODO: Add a more detailed description of 'ImageValidation' validation rule." ),
    DisplayName( "ImageValidation" ) ]
    public class ImageValidation : ValidationRule
    {
        string imagePath;
          

        public ImageValidation()
        {
        }

                        
        public string ImagePath
        {
           get { return imagePath; }
           set { imagePath=value; }
            
        }
        

        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A ValidationEventArgs object that contains the event data.</param>
        public override void Validate(object sender, ValidationEventArgs e)
        {
        }
    }
}
