/*
 * Validation rule that holds MethodName, Paramlist and ReturnTypeList as settings, though Validate
 * reads none of them. Its try block is empty, so the catch can't run and each call returns leaving
 * IsValid and Message on the event unchanged.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebServicesTesting.Automation.WebTest.ValidationRules
{
    [Description("TODO: Add a more detailed description of 'MethodProtoTypeValidation' validation rule.")]
    [DisplayName("MethodProtoTypeValidation")]
    public class MethodProtoTypeValidation : ValidationRule
    {
        private string Methodname;
        private string paramlist;
        private string returnTypeList;

        public MethodProtoTypeValidation()
        {
        }

        public string MethodName
        {
            get
            {
                return this.Methodname;
            }
            set
            {
                this.Methodname = value;
            }
        }

        public string Paramlist
        {
            get
            {
                return this.paramlist;
            }
            set
            {
                this.paramlist = value;
            }
        }

        public string ReturnTypeList
        {
            get
            {
                return this.returnTypeList;
            }
            set
            {
                this.returnTypeList = value;
            }
        }

        /// <summary>
        /// Nothing in the body touches e, so attaching this rule to a request never changes whether
        /// it passes.
        /// </summary>
        public override void Validate(object sender, ValidationEventArgs e)
        {
            string testMessage = "";
            try
            {
            }
            catch (Exception exception)
            {
                string validMsg = exception.Message.ToString();
            }
        }
    }

}
