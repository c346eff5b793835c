using System;
using System.ComponentModel;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
     /// <summary>
     /// This rule will compare a value in the context against an expected data field value
     /// </summary>
     public class CompareContextParameterToDataField : ValidationRule
     {
          private string contextVariableName;
          private string dataFieldValue;

          [Description("Context Variable Name to compare")]
          public string ContextVariableName
          {
               get { return contextVariableName; }
               set { contextVariableName = value; }
          }

          [Description("Data Field Value to compare")]
          public string DataFieldValue
          {
               get { return dataFieldValue; }
               set { dataFieldValue = value; }
          }

          /// <summary>
          /// Rule name to display
          /// </summary>
          public override string RuleName
          {
               get
               {
                    return "Comparion of Context Param to Data Field";
               }
          }

          public override void Validate(object sender, ValidationEventArgs e)

                  {
            //see if the context value is equal to the data field value
            if (((string)e.WebTest.Context[contextVariableName]).Equals(dataFieldValue,
              (StringComparison.InvariantCultureIgnoreCase)))
            {
                e.IsValid = true;
            }
            else
            {
                e.IsValid = false;
                e.Message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                     "The context variables {0} and {1} did not match!",
                     e.WebTest.Context[contextVariableName], this.DataFieldValue);
            }
        }
    }
}
