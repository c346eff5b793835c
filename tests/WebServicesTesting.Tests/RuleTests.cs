/*
 * Runs each extraction rule, validation rule and request plug-in the way a web test run does, with
 * no network: requests carry a StringHttpBody, and responses are built from literal SOAP text. The
 * static helpers build the envelope, the request and the event arguments, call the rule once and
 * return the arguments, so tests can read Success, IsValid, Message and the request outcome. Rules
 * and plug-ins share data only through webTest.Context. An extraction or validation therefore has
 * to run before the plug-in or validation that reads its context key, and later runs overwrite
 * earlier keys. DatabaseTests and UnitTestHelperTests reuse these helpers and constants.
 */
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.VisualStudio.TestTools.WebTesting;
using WebServicesTesting.Automation.WebTest.ExtractionRules;
using WebServicesTesting.Automation.WebTest.Helper.CustomPlugIns;
using WebServicesTesting.Automation.WebTest.PlugIns;
using WebServicesTesting.Automation.WebTest.ValidationRules;

namespace WebServicesTesting.Tests
{
    /// <summary>
    /// Rules and plug-ins driven as the host drives them: a web test with its context, a request
    /// with a StringHttpBody, a response from XML text, then the rule's own method.
    /// </summary>
    [TestClass]
    public class RuleTests
    {
        /// <summary>
        /// A response whose single result text is 30; tests derive other ages from it with Replace.
        /// </summary>
        internal const string AgeResponse = "<GetAgeResponse xmlns='http://tempuri.org/'><GetAgeResult>30</GetAgeResult></GetAgeResponse>";
        /// <summary>
        /// A request with two parameters, name and age, which the parameter rules format and count.
        /// </summary>
        internal const string AgeRequest = "<GetAge xmlns='http://tempuri.org/'><name>Bob</name><age>30</age></GetAge>";

        /// <summary>
        /// Wraps a body in a SOAP 1.1 envelope with the s prefix, so the rules' element lookups see
        /// a real envelope.
        /// </summary>
        internal static string Soap(string body)
        {
            return "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body>" + body + "</s:Body></s:Envelope>";
        }

        /// <summary>
        /// The address is never contacted. The body is a StringHttpBody, so rules read the request
        /// text from BodyString.
        /// </summary>
        internal static WebTestRequest Request(string body)
        {
            WebTestRequest request = new WebTestRequest("http://127.0.0.1/");
            request.Body = new StringHttpBody();
            request.Body.BodyString = body;
            return request;
        }

        internal static ExtractionEventArgs Extract(ExtractionRule rule, WebTest webTest, string requestBody, string response)
        {
            // The request body and the response text are separate arguments, because some rules
            // read the request and others read the response.
            ExtractionEventArgs e = new ExtractionEventArgs(webTest, Request(requestBody), new WebTestResponse(response));
            rule.Extract(webTest, e);
            return e;
        }

        internal static ValidationEventArgs Validate(ValidationRule rule, WebTest webTest, string requestBody, string response)
        {
            ValidationEventArgs e = new ValidationEventArgs(webTest, Request(requestBody), new WebTestResponse(response));
            rule.Validate(webTest, e);
            return e;
        }

        /// <summary>
        /// Runs the plug-in's PostRequest on a request that starts with the other outcome.
        /// </summary>
        internal static void AssertOutcome(Outcome expected, WebTestRequestPlugin plugin, WebTest webTest)
        {
            WebTestRequest request = Request("");
            // The request starts with the opposite outcome, so the assertion fails if the plug-in
            // leaves the outcome unchanged.
            request.Outcome = expected == Outcome.Pass ? Outcome.Fail : Outcome.Pass;
            plugin.PostRequest(webTest, new PostRequestEventArgs(webTest, request));
            Assert.AreEqual(expected, request.Outcome);
        }

        [TestMethod]
        public void ServiceReturn_ExtractedValueValidatedIntoOutcome()
        {
            WebTest webTest = new WebTest();
            // The extracted text is stored under ContextParam. The plug-in below reads the
            // validation's result through the same ContextParam.
            Assert.IsTrue(Extract(new ServiceReturnExtraction { XPathExpression = "GetAgeResult", ContextParam = "Age" }, webTest, "", Soap(AgeResponse)).Success);
            Assert.AreEqual("30", webTest.Context["Age"]);

            Validate(new ServiceResponseValidation { ContextParam = "Age", Expected = "30" }, webTest, "", "");
            AssertOutcome(Outcome.Pass, new OutcomePlugin { ContextParam = "Age" }, webTest);

            // An expected 31 against the stored "30" turns the result that the plug-in reads into
            // a failure.
            Validate(new ServiceResponseValidation { ContextParam = "Age", Expected = "31" }, webTest, "", "");
            AssertOutcome(Outcome.Fail, new OutcomePlugin { ContextParam = "Age" }, webTest);
        }

        [TestMethod]
        public void ServiceReturnExtraction_JoinsChildTexts_FailsOnNonXml()
        {
            WebTest webTest = new WebTest();
            // When the element has children, their texts are joined with commas: 1 and 2 give
            // "1,2".
            Extract(new ServiceReturnExtraction { XPathExpression = "Pair", ContextParam = "Pair" }, webTest, "", Soap("<Pair><a>1</a><b>2</b></Pair>"));
            Assert.AreEqual("1,2", webTest.Context["Pair"]);

            // Text that is not XML makes the extraction fail. The message begins with the rule's
            // name and the ContextParameterName in brackets.
            ExtractionEventArgs e = Extract(new ServiceReturnExtraction { XPathExpression = "Pair", ContextParam = "Pair", ContextParameterName = "Pair" }, webTest, "", "not xml");
            Assert.IsFalse(e.Success);
            StringAssert.StartsWith(e.Message, "ExtractionRule1[Pair] Exception: ");
        }

        [TestMethod]
        public void XPathExtraction_ComparedToDataField_NoMatchFails()
        {
            WebTest webTest = new WebTest();
            // The response: prefix matches the result element in both SOAP envelopes used below.
            XPathExtraction rule = new XPathExtraction { XPathExpression = "//response:GetAgeResult", ContextParameterName = "Age" };
            // 29 is stored first and then overwritten by the SOAP 1.2 run, so the key ends with
            // the value of the last extraction, "30".
            Assert.IsTrue(Extract(rule, webTest, "", Soap(AgeResponse.Replace("30", "29"))).Success);
            string soap12 = "<s:Envelope xmlns:s='http://www.w3.org/2003/05/soap-envelope'><s:Body>" + AgeResponse + "</s:Body></s:Envelope>";
            Assert.IsTrue(Extract(rule, webTest, "", soap12).Success);
            Assert.AreEqual("30", webTest.Context["Age"]);

            Assert.IsTrue(Validate(new CompareContextParameterToDataField { ContextVariableName = "Age", DataFieldValue = "30" }, webTest, "", "").IsValid);
            ValidationEventArgs differs = Validate(new CompareContextParameterToDataField { ContextVariableName = "Age", DataFieldValue = "31" }, webTest, "", "");
            Assert.IsFalse(differs.IsValid);
            // The message lists the context value first and the data field value second.
            Assert.AreEqual("The context variables 30 and 31 did not match!", differs.Message);

            // A query that finds nothing fails the extraction, and the message repeats the query.
            ExtractionEventArgs missing = Extract(new XPathExtraction { XPathExpression = "//response:Missing", ContextParameterName = "Other" }, webTest, "", Soap(AgeResponse));
            Assert.IsFalse(missing.Success);
            Assert.AreEqual("No result for query: //response:Missing", missing.Message);
        }

        [TestMethod]
        public void InvalidDataExtraction_StoresMatch_NoMatchFailsTheRequest()
        {
            WebTest webTest = new WebTest();
            ExtractionEventArgs found = Extract(new InvalidDataExtraction { XPathExpression = "//response:GetAgeResult", ContextParameterName = "Age" }, webTest, "", Soap(AgeResponse));
            Assert.AreEqual("30", webTest.Context["Age"]);
            // A match stores the text and leaves the request outcome at Pass.
            Assert.AreEqual(Outcome.Pass, found.Request.Outcome);

            ExtractionEventArgs none = Extract(new InvalidDataExtraction { XPathExpression = "//response:Missing", ContextParameterName = "Other" }, webTest, "", Soap(AgeResponse));
            // With no match the extraction still succeeds, but it stores fixed text under the key
            // and sets the request's outcome to Fail.
            Assert.IsTrue(none.Success);
            Assert.AreEqual("No Response From Service-Invalid Data", webTest.Context["Other"]);
            Assert.AreEqual(Outcome.Fail, none.Request.Outcome);
        }

        [TestMethod]
        public void Exception_FaultTextValidatedIntoOutcome_MissingFaultOrValueFails()
        {
            WebTest webTest = new WebTest();
            string fault = Soap("<s:Fault><faultcode>s:Client</faultcode><faultstring>Invalid age</faultstring></s:Fault>");
            // The faultstring of a SOAP fault is stored under ContextParam.
            Assert.IsTrue(Extract(new ExceptionExtraction { ContextParam = "Error" }, webTest, "", fault).Success);
            Assert.AreEqual("Invalid age", webTest.Context["Error"]);

            Validate(new ExceptionValidation { ContextParam = "Error", ErrorMsg = "Invalid age" }, webTest, "", "");
            AssertOutcome(Outcome.Pass, new ExceptionPlugin { ContextParam = "Error" }, webTest);
            // The validation result goes to the fixed key "Exception Validation", which does not
            // depend on ContextParam.
            Assert.AreEqual("True", webTest.Context["Exception Validation"]);

            // Changing the stored fault text makes the same validation fail; a plug-in pointed at
            // a context key that was never set also fails.
            webTest.Context["Error"] = "Other fault";
            Validate(new ExceptionValidation { ContextParam = "Error", ErrorMsg = "Invalid age" }, webTest, "", "");
            AssertOutcome(Outcome.Fail, new ExceptionPlugin { ContextParam = "Error" }, webTest);
            AssertOutcome(Outcome.Fail, new ExceptionPlugin { ContextParam = "Missing" }, webTest);
            Assert.AreEqual("False", webTest.Context["Exception Validation"]);

            // A response with no fault makes the extraction fail.
            Assert.IsFalse(Extract(new ExceptionExtraction { ContextParam = "Error" }, webTest, "", Soap(AgeResponse)).Success);
        }

        [TestMethod]
        public void ParameterExtraction_ValidatesRequestParameters_BadItemsFail()
        {
            WebTest webTest = new WebTest();
            Assert.IsTrue(Extract(new ParameterExtraction { XPathExpression = "GetAge", ContextParam = "Params" }, webTest, Soap(AgeRequest), "").Success);
            // Each child becomes "name - value", the pairs are joined by ", ", and their number
            // goes to "Parameter Count".
            Assert.AreEqual("name - Bob, age - 30", webTest.Context["Params"]);
            Assert.AreEqual(2, webTest.Context["Parameter Count"]);

            // ParamValues lists the values in order, after the " - " of each pair; an age of 31
            // against 30 gives "False".
            Validate(new ParamValidation { ContextParam = "Params", ParamValues = "Bob, 30" }, webTest, "", "");
            Assert.AreEqual("True", webTest.Context["ParamsValidation"]);
            Validate(new ParamValidation { ContextParam = "Params", ParamValues = "Bob, 31" }, webTest, "", "");
            Assert.AreEqual("False", webTest.Context["ParamsValidation"]);
            // A value that contains hyphens still matches, because only the " - " with spaces
            // separates name from value.
            webTest.Context["Params"] = "born - 2024-01-02";
            Validate(new ParamValidation { ContextParam = "Params", ParamValues = "2024-01-02" }, webTest, "", "");
            Assert.AreEqual("True", webTest.Context["ParamsValidation"]);

            // An item without " - " makes the rule invalid.
            webTest.Context["Params"] = "Bob";
            Assert.IsFalse(Validate(new ParamValidation { ContextParam = "Params", ParamValues = "Bob" }, webTest, "", "").IsValid);
            // An element with no children gives empty text and a count of 0.
            Assert.IsTrue(Extract(new ParameterExtraction { XPathExpression = "GetAge", ContextParam = "Params" }, webTest, Soap("<GetAge/>"), "").Success);
            Assert.AreEqual("", webTest.Context["Params"]);
            Assert.AreEqual(0, webTest.Context["Parameter Count"]);
        }

        [TestMethod]
        public void XMLExtraction_StoresParametersPassedAndCount()
        {
            WebTest webTest = new WebTest();
            Extract(new XMLExtraction { XPathExpression = "GetAge" }, webTest, Soap(AgeRequest), "");

            // Unlike ParameterExtraction, each pair is followed by a single space, and that
            // includes the last one.
            Assert.AreEqual("name - Bob age - 30 ", webTest.Context["Parameter Passed"]);
            Assert.AreEqual(2, webTest.Context["Parameter Count"]);
        }

        [TestMethod]
        public void SchemaValidation_ValidBodyTrue_BrokenBodyOrMissingXsdFalse()
        {
            WebTest webTest = new WebTest();
            // The rule validates the request body, not the response, against the schema file and
            // target namespace.
            SchemaValidation rule = new SchemaValidation { XsdPath = UnitTestHelperTests.WriteTempFile(UnitTestHelperTests.AgeSchema), TargetNameSpace = "http://tempuri.org/", ContextParam = "Age" };
            Validate(rule, webTest, "<GetAge xmlns='http://tempuri.org/'><age>30</age></GetAge>", "");
            Assert.AreEqual("True", webTest.Context["AgeValidation"]);

            Validate(rule, webTest, "<GetAge xmlns='http://tempuri.org/'><age>old</age></GetAge>", "");
            Assert.AreEqual("False", webTest.Context["AgeValidation"]);
            // The error key has two spaces in its name. Its value starts with "False" followed
            // directly by "Error Msg - ".
            StringAssert.StartsWith((string)webTest.Context["Schema  Error"], "FalseError Msg - ");

            // The valid run first sets "True", so the next line shows that a missing schema file
            // rewrites the key to "False" and makes the rule invalid.
            Validate(rule, webTest, "<GetAge xmlns='http://tempuri.org/'><age>30</age></GetAge>", "");
            rule.XsdPath += ".missing";
            Assert.IsFalse(Validate(rule, webTest, "<GetAge xmlns='http://tempuri.org/'><age>30</age></GetAge>", "").IsValid);
            Assert.AreEqual("False", webTest.Context["AgeValidation"]);
        }

        [TestMethod]
        public void SchemaValidation_ConcurrentRuns_EachGetsItsOwnResult()
        {
            string xsd = UnitTestHelperTests.WriteTempFile(UnitTestHelperTests.AgeSchema);
            // 200 concurrent runs alternate between valid and invalid bodies, each with its own
            // WebTest. Every run must find its own result in its own context.
            System.Threading.Tasks.Parallel.For(0, 200, i =>
            {
                WebTest webTest = new WebTest();
                string age = i % 2 == 0 ? "30" : "old";
                Validate(new SchemaValidation { XsdPath = xsd, TargetNameSpace = "http://tempuri.org/", ContextParam = "Age" }, webTest, "<GetAge xmlns='http://tempuri.org/'><age>" + age + "</age></GetAge>", "");
                Assert.AreEqual(i % 2 == 0 ? "True" : "False", webTest.Context["AgeValidation"]);
            });
        }

        [TestMethod]
        public void FileCreationValidation_TrueForExistingFile_FalseForMissing()
        {
            WebTest webTest = new WebTest();
            string path = UnitTestHelperTests.WriteTempFile("x");
            // The result goes to ContextParam + "Validation"; the file exists, so it is "True".
            Validate(new FileCreationValidation { FilePath = path, ContextParam = "File" }, webTest, "", "");
            Assert.AreEqual("True", webTest.Context["FileValidation"]);

            File.Delete(path);
            Validate(new FileCreationValidation { FilePath = path, ContextParam = "File" }, webTest, "", "");
            Assert.AreEqual("False", webTest.Context["FileValidation"]);
        }

        [TestMethod]
        public void Merge_TwoValuesJoinedAgainstExpected_IntoOutcome()
        {
            WebTest webTest = new WebTest();
            webTest.Context["First"] = "John";
            webTest.Context["Last"] = "Smith";

            // The two context values are joined with a space and compared with Expected.
            // MergePlugin takes no key, so it reads a fixed one.
            Validate(new MergeTwoServcResponseValidation { ContextParam1 = "First", ContextParam2 = "Last", Expected = "John Smith" }, webTest, "", "");
            AssertOutcome(Outcome.Pass, new MergePlugin(), webTest);

            Validate(new MergeTwoServcResponseValidation { ContextParam1 = "First", ContextParam2 = "Last", Expected = "John Smyth" }, webTest, "", "");
            AssertOutcome(Outcome.Fail, new MergePlugin(), webTest);
        }

        [TestMethod]
        public void Cache_SameValueTwiceThenNewValueAfterDelayPasses()
        {
            WebTest webTest = new WebTest();
            // Only this extraction has a Delay, and the rule stores it under the context key
            // "Delay".
            CacheExtraction first = new CacheExtraction { XPathExpression = "GetAgeResult", ContextParam = "First", Delay = "0.01" };
            Extract(first, webTest, "", Soap(AgeResponse));
            Extract(new CacheExtraction { XPathExpression = "GetAgeResult", ContextParam = "Second" }, webTest, "", Soap(AgeResponse));
            Assert.AreEqual("30", webTest.Context["First"]);
            Assert.AreEqual("0.01", webTest.Context["Delay"]);
            // A response that starts with an XML declaration is still read.
            Extract(new CacheExtraction { XPathExpression = "GetAgeResult", ContextParam = "Declared" }, webTest, "", "<?xml version='1.0' encoding='utf-8'?>" + Soap(AgeResponse));
            Assert.AreEqual("30", webTest.Context["Declared"]);
            // The delay plug-in runs between the two identical reads and the changed third read.
            new DelayPlugin().PostRequest(webTest, new PostRequestEventArgs(webTest, Request("")));

            CacheOutcomePlugin outcome = new CacheOutcomePlugin { ContextParam1 = "First", ContextParam2 = "Second", ContextParam3 = "Third" };
            Extract(new CacheExtraction { XPathExpression = "GetAgeResult", ContextParam = "Third" }, webTest, "", Soap(AgeResponse.Replace("30", "31")));
            // Pass needs First and Second to be equal and Third to differ: 30, 30 and 31.
            AssertOutcome(Outcome.Pass, outcome, webTest);

            Extract(new CacheExtraction { XPathExpression = "GetAgeResult", ContextParam = "Third" }, webTest, "", Soap(AgeResponse));
            // Third equal to the others fails; so does a context key that was never set.
            AssertOutcome(Outcome.Fail, outcome, webTest);
            AssertOutcome(Outcome.Fail, new CacheOutcomePlugin { ContextParam1 = "Missing", ContextParam2 = "Second", ContextParam3 = "Third" }, webTest);
        }
    }
}
