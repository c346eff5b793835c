namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using System.ComponentModel;
    using System.IO;
    using System.Globalization;
    using Microsoft.VisualStudio.TestTools.WebTesting;
    using Microsoft.VisualStudio.TestTools.WebTesting.Rules;
    

    /// <summary>
    /// Description of SchemaValidation.
    /// </summary>
    [Description("TODO: Add a more detailed description of 'SchemaValidation' validation rule."),
    DisplayName("SchemaValidation")]
    public class SchemaValidation : ValidationRule
    {
        string xsdPath;
        string targetNameSpace;
        string contextParam;

        public SchemaValidation()
        {
        }


        public string XsdPath
        {
            get { return xsdPath; }
            set { xsdPath = value; }

        }

        public string TargetNameSpace
        {
            get { return targetNameSpace; }
            set { targetNameSpace = value; }

        }

        public string ContextParam
        {
            get { return contextParam; }
            set { contextParam = value; }

        }


        /// <summary>
        /// To catch the validation error messages.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="arg">A ValidationEventArgs object that contains the event data.</param>

        private static void ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs arg)
        {
            // get the error msg into a variable
            Errormsg.Global = arg.Message.ToString();

        }

       
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">A ValidationEventArgs object that contains the event data.</param>
        public override void Validate(object sender, Microsoft.VisualStudio.TestTools.WebTesting.ValidationEventArgs e)
        {
            string schemaMsg;

            try
            {
                // get the xsd to be validated
                schemaMsg = null;
                // The shared message is reset first, so an error left from an earlier run cannot
                // fail this one.
                Errormsg.Global = null;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                // Loads the XSD from the given path under TargetNameSpace; a path that cannot be
                // read throws into the general catch.
                settings.Schemas.Add(targetNameSpace, xsdPath);

                // set the event handler
                settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationEventHandler);

                //validate the request xml with the xsd
                StringHttpBody bodyValue = (StringHttpBody)e.Request.Body;
                string strBodyText = bodyValue.BodyString;

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                
                doc.LoadXml(strBodyText);
                
                // The request body is written to a temp file of this run's own and read back
                // through a validating reader.
                string tempFile = "C:\\Windows\\Temp\\temp" + Guid.NewGuid().ToString("N") + ".xml";
                doc.Save(tempFile);

                XmlReader reader = XmlReader.Create(tempFile, settings);
                
                // Building the XPathDocument reads the whole file, and that read is what triggers
                // the schema validation events.
                XPathDocument doc1 = new XPathDocument(reader);


                // Pass the error message to the context
                if (Errormsg.Global != null)
                {
                    // Only the last message is recorded, under the key "Schema  Error" with two
                    // spaces, prefixed with "FalseError Msg - ".
                    e.WebTest.Context["Schema  Error"] = "FalseError Msg - " + Errormsg.Global;
                    e.WebTest.Context[ContextParam + "Validation"] = "False";
                }
                else
                {
                    e.WebTest.Context[ContextParam + "Validation"] = "True";
                }

                reader.Close();

                // delete the sample xml file
                File.Delete(tempFile);

            }
            catch (System.Xml.Schema.XmlSchemaValidationException ex)
            {
                e.WebTest.Context[ContextParam + "Validation"] = "False";
                schemaMsg = ex.Message;
            }
            catch (Exception ex)
            {
                // An unreadable schema, a malformed body or a request without a text body fails
                // the rule and stores "False".
                e.WebTest.Context[ContextParam + "Validation"] = "False";
                e.IsValid = false;
                e.Message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                 "{0} Exception:", ex.Message.ToString());
            }
        }
    }


    /// <summary>
    /// Holds the last schema error message in a static field of its own for each thread, so
    /// concurrent runs do not overwrite each other's message.
    /// </summary>
    public class Errormsg
{
public Errormsg() {}
[ThreadStatic]
public static string Global=null;
}

}
