using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Serialization;


namespace WebServicesTesting.Automation
{
    /// <summary>
    /// Helper methods for unit test validations
    /// </summary>
    public class UnitTest
    {
        
        private TestContext TestContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return TestContextInstance;
            }
            set
            {
                TestContextInstance = value;
            }
        }

        /// <summary>
        /// Compares two Strings for Pass/Fail 
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="expected"></param>
        /// <param name="actual"></param>
        /// 
        #region generic use methods
        public void CompareString(int condition, string expected, string actual)
        {

            int pass = actual.Trim().CompareTo(expected.Trim().ToString());
            Assert.AreEqual(0, pass, "Expected String:" + expected.Trim().ToString() + " doesn't match with Actual String: " + actual);

        }
        /// <summary>
        /// Compares two String Arrays element by element
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="expected"></param>
        /// <param name="actual"></param>
        public void CompareString(int condition, string[] expected, string[] actual)
        {

            for (int i = 0; i < expected.Length; i++)
            {
                int pass = actual[i].CompareTo(expected[i].Trim().ToString());
                if (pass != 0)
                {
                    Assert.AreEqual(0, pass, "Expected String Array doesn't match with Actual String Array");
                    break;
                }

            }


        }
        /// <summary>
        /// Compares a String with an String Array Index Zero
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="expected"></param>
        /// <param name="actual"></param>
        public void CompareString(int condition, string[] expected, string actual)
        {

            int pass = actual.Trim().CompareTo(expected[0].Trim().ToString());
            Assert.AreEqual(0, pass, "Expected String Array doesn't match with Actual String");



        }

        /// <summary>
        /// Compares Dictionary with respect to element in the expected array
        /// </summary>
        /// <param name="ActualDic"></param>
        /// <param name="expected"></param>
        public void CompareDictionaryWithExpectedArray(Dictionary<int, string> ActualDic, string[,] expected)
        {

            // Length counts every cell of the two-column array, so a 3x2 array gives 6 / 2 = 3
            // and every row is visited.
            for (int i = 0; i < expected.Length / 2; i++)
            {
                // Each expected row is searched across every dictionary entry, so dictionary order
                // does not matter here. A row whose key no entry has fails on the key.
                int pass1 = -1;
                int pass2 = -1;
                foreach (KeyValuePair<int, string> kvp in ActualDic)
                {



                    string ActKey = kvp.Key.ToString();
                    // Keys are compared as text, so the expected key must be written as
                    // int.ToString() renders it, e.g. "7" and not "07".
                    pass1 = string.Compare(expected[i, 0], ActKey);

                    pass2 = string.Compare(expected[i, 1], kvp.Value);

                    // Once the key matches, its value is asserted below, so a differing value fails.
                    if (pass1 == 0)
                    {
                        break;
                    }

                }
                Assert.AreEqual(0, pass1, "Expected dictionary key doesnt match with Actual dictionary key");
                Assert.AreEqual(0, pass2, "Expected dictionary value doesn't match with Actual dictionary key");
            }


        }
        #endregion
        #region DB Validation
        /// <summary>
        ///  validation against database table 
        /// </summary>
        /// <param name="ConnString">Connection String of the db to which query would be executed</param>
        /// <param name="Query">Select statement to fetch the result from database table</param>
        /// <param name="expected">expected string/valaue</param>
        public void Verify_DbInsert(string ConnString, string Query, string expected)
        {
            //Create DataTable
            DataTable dataTable = GetDataTable(ConnString, Query);


            //Get All rows of dataTable
            string actual = null;
            foreach (DataRow row in dataTable.Rows)
            {
                //Fetch All columns of rows and add them in string.
                foreach (DataColumn column in dataTable.Columns)
                {
                    // Every cell is trimmed and cells run row by row, column by column, so
                    // expected must list all rows flattened into one comma-separated string.
                    actual = actual + row[column].ToString().Trim() + ",";
                }
            }
            // Removes the trailing comma appended after the last cell, e.g. "1,abc," becomes
            // "1,abc". With no rows, actual stays null and this line throws.
            actual = actual.Substring(0, actual.Length - 1);



            Assert.AreEqual(expected, actual, "Expected does not match actual");
        }

        public void Verify_DBUpdate(string ConnString, string Query, string expected)
        {
            DataTable dataTable = GetDataTable(ConnString, Query);

            string actual = null;
            foreach (DataRow row in dataTable.Rows)
            {

                foreach (DataColumn column in dataTable.Columns)
                {
                    // The separator here is comma plus space, unlike Verify_DbInsert, so expected
                    // must be written as "a, b".
                    actual = actual + row[column].ToString().Trim() + ", ";
                }
            }
            // Drops the trailing ", " (two characters) after the last cell.
            actual = actual.Substring(0, actual.Length - 2);

            Assert.AreEqual(expected, actual, "Expected does not match actual");
        }

        public void Verify_DBDelete(string ConnString, string Query)
        {
            DataTable dataTable = GetDataTable(ConnString, Query);
            int count = dataTable.Rows.Count;
            // The query is expected to select the deleted record, so any row returned means it is
            // still present.
            Assert.AreEqual(0, count, "Record not deleted from DB");

        }


        /// <summary>
        /// Validation against dataset
        /// </summary>
        /// <param name="ConnString">Connection String of the db to which query would be executed</param>
        /// <param name="Query">Select statement to fetch the result from database table</param>
        /// <param name="dst">Prepopulated dataset</param>
        public void Verify_Dataset(string ConnString, string Query, DataSet dst)
        {
            DataTable dataTable = GetDataTable(ConnString, Query);
            DataTable dstTable = dst.Tables[0];

            // Rows are matched by position, so both tables must come back in the same order and
            // dst needs at least as many rows as the query returns.
            for (int index = 0; index < dataTable.Rows.Count; index++)
            {
                object[] OriginalColVal = dataTable.Rows[index].ItemArray;
                object[] NewColVal = dstTable.Rows[index].ItemArray;
                // SequenceEqual compares each cell with object.Equals, so the column types must
                // match as well as the values, e.g. int 5 does not equal long 5.
                bool ifEqual = OriginalColVal.SequenceEqual(NewColVal);
                if (ifEqual)
                {

                }
                else
                {
                    Assert.Fail("Dataset does not matchexpected-" + string.Join(",", NewColVal) + " Actual-" + string.Join(",", OriginalColVal));
                }
            }
        }

        #endregion DB Validation
        #region WSDL Schema Validation

        /// <summary>
        /// To carry on the validation of schema
        /// </summary>
        /// <param name="targetNameSpace">WSDL Target NameSpace</param>
        /// <param name="xsdPath">XSD path of the service to be validated against</param>
        /// <param name="requestXml">Service request as a XML document</param>
        /// <returns></returns>
        public bool Verify_Schema(string targetNameSpace, string xsdPath, string requestXml)
        {
            bool flag = false;
            try
            {
                // The handler writes into this static field, one for each thread, so it is reset
                // before each validation.
                UnitTest.Errormsg.Global = null;

                //Set the validation settings.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                // Loads the schema from xsdPath for targetNameSpace. A missing or invalid schema
                // throws and ends in the catch blocks, which return false.
                settings.Schemas.Add(targetNameSpace, xsdPath);
                settings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandler);

                //Create the XmlReader object.
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external entities or DTDs.
                doc.XmlResolver = null;

                doc.LoadXml(requestXml);
                // The request is written to a temp file of this call's own and read back through a
                // validating reader.
                string tempFile = @"C:\Windows\Temp\temp" + Guid.NewGuid().ToString("N") + ".xml";
                doc.Save(tempFile);
                XmlReader reader = XmlReader.Create(tempFile, settings);

                // this is the object required to ensure complete validation.
                XPathDocument document = new XPathDocument(reader);

                // Only the last error message is kept; any message at all means the document
                // failed.
                if (UnitTest.Errormsg.Global != null)
                {
                    flag = false;
                }
                else
                {
                    flag = true;
                }
                reader.Close();
                // This point is reached only on success. On an exception the reader stays open and
                // the temp file remains.
                File.Delete(tempFile);
                return flag;

            }
            catch (System.Xml.Schema.XmlSchemaValidationException e)
            {
                string error1 = e.Message;
                // Any failure, schema or otherwise, is reported as false, not thrown.
                return flag = false;
            }
            catch (Exception E)
            {
                string error2 = E.Message.ToString();
                return flag = false;
            }

        }
        #endregion WSDL Schema Validation

        /// <summary>
        /// Validation of method prototype
        /// </summary>
        /// <param name="myObject"></param>
        /// <param name="Methodname"></param>
        /// <param name="paramlist"></param>
        /// <param name="returnTypelist"></param>
        public void Verify_methodPrototype(object myObject, string Methodname, string paramlist, string returnTypelist)
        {
            string text = "";
            bool passvalue = false;
            bool passvalue2 = false;

            // GetMethod by name alone throws AmbiguousMatchException when the type has overloads
            // of that name.
            var methodInfo = myObject.GetType().GetMethod(Methodname);

            if (methodInfo == null)
            {
                Assert.Fail("Method does mot exist");
            }
            else
            {
                System.Reflection.ParameterInfo[] parameters = methodInfo.GetParameters();
                // ReturnType.ToString() gives the full name, so returnTypelist needs, e.g.,
                // "System.String", not "string".
                var returnType = methodInfo.ReturnType.ToString();

                foreach (System.Reflection.ParameterInfo temp in parameters)
                {
                    // Parameter full names are joined with no separator, e.g.
                    // "System.Int32System.String".
                    text += temp.ParameterType.FullName;
                }

                // Removing the commas makes "System.Int32,System.String" match that joined form. A
                // space after a comma would stop the match.
                string temp1 = paramlist.Replace(",", "");
                if (temp1.Equals(text))
                {
                    passvalue = true;
                }
                else
                {
                    passvalue = false;
                }
                if (returnType.Equals(returnTypelist))
                {
                    passvalue2 = true;
                }
                else
                {
                    passvalue2 = false;
                }

                // When both parts differ, the combined message is reported first; Assert.Fail
                // throws, so later checks are not reached.
                if (passvalue.Equals(false) && passvalue2.Equals(false))
                {
                    Assert.Fail("Parametr && Return Type does not match");
                }

                if (passvalue.Equals(false))
                {
                    Assert.Fail("Parametr does not match");
                }

                if (passvalue2.Equals(false))
                {
                    Assert.Fail("Return Type does not match");
                }


            }
        }

        /// <summary>
        /// Validation of methodname from the webservices currently in use in the Current AS-IS application
        /// </summary>
        /// <param name="myObject"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool Verify_MethodExistence(object myObject, List<string> list)
        {
            bool pass = true;
            string exceptionMsg = null;

            try
            {
                //Fetch all Server Methods list
                System.Reflection.MethodInfo[] reflectedMethod = myObject.GetType().GetMethods();
                bool pass1 = false;
                // Returns false if any listed name is missing. An empty list returns true.
                foreach (string temp in list)
                {
                    foreach (System.Reflection.MethodInfo src in reflectedMethod)
                    {
                        if (temp == src.Name)
                        {
                            pass1 = true;
                            break;
                        }
                        else
                        {
                            pass1 = false;
                        }
                    }
                    // pass1 is set again on every name, so one missing name is enough to make the
                    // whole result false.
                    if (!pass1)
                    {
                        pass = false;
                    }

                }



                return pass;
            }
            catch (Exception e)
            {
                exceptionMsg = e.Message.ToString();
                return pass = false;
            }



        }
        /// <summary>
        /// To verify whether a file is created
        /// </summary>
        /// <param name="FilePath"></param>
        public void Verify_FileCreation(string FilePath)
        {
            bool pass = File.Exists(FilePath);
            if (pass)
            {

            }
            else
            {

                Assert.Fail("File does not exist");

            }
        }
        /// <summary>
        /// Verifies the number of rows created in the dataset sent by the method after reading a database query
        /// </summary>
        /// <param name="expected">Number of rows in the dataset</param>
        /// <param name="actual">Number of rows in the actual dataset returned</param>
        public void Verify_RowCountDataSet(int expected, int actual)
        {
            Assert.AreEqual(expected, actual);
        }


        #region DTO Validations

        /// <summary>
        /// To populate DTO (source) 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="DTOObject"></param>
        /// <param name="myObj"></param>
        /// <returns></returns>
        public List<T> DTO_PopulateObject<T>(object DTOObject, object myObj)
        {

            List<T> mylistexp = new List<T>();
            System.Reflection.PropertyInfo[] srcFields = myObj.GetType().GetProperties();
            // Every public property of myObj must also exist on DTOObject by name; otherwise
            // myInfo2 is null and the read throws.

            foreach (System.Reflection.PropertyInfo info in srcFields)
            {
                System.Reflection.PropertyInfo myInfo = myObj.GetType().GetProperty(info.Name);
                System.Reflection.PropertyInfo myInfo2 = DTOObject.GetType().GetProperty(info.Name);
                if (myInfo2.GetValue(DTOObject, null) != null)
                {
                    // Values are stored as trimmed strings, so every property of myObj must be of
                    // type string.
                    myInfo.SetValue(myObj, myInfo2.GetValue(DTOObject, null).ToString().Trim(), null);
                }
                else
                {
                    // DBNull.Value.ToString() is the empty string, so a null source value becomes
                    // "".
                    myInfo.SetValue(myObj, DBNull.Value.ToString(), null);
                }
            }
            // The list always holds exactly this one object, cast to T.
            mylistexp.Add((T)myObj);

            return mylistexp;
        }
        /// <summary>
        /// To populate DTO object from Database (source)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<T> DTO_PopulateDBResults<T>(DataTable dt) where T : class
        {
             List<T> act_mylist = new List<T>();
            int row_count, col_count;
            row_count = dt.Rows.Count;
            col_count = dt.Columns.Count;
            string[] colname = new string[col_count];
            int j = 0;
            foreach (DataColumn col in dt.Columns)
            {
                // Column names are used as property names on T, so each column needs a matching
                // public string property.
                colname[j++] = col.ToString();
            }
            for (j = 0; j < row_count; j++)
            {
                // Activator.CreateInstance<T> needs a public parameterless constructor on T.
                T temp = Activator.CreateInstance<T>();
                DataRow dr1 = dt.Rows[j];
                
                for (int k = 0; k < col_count; k++)
                {
                    var info = temp.GetType().GetProperty(colname[k]);
                    // Cells are stored as trimmed strings; DBNull becomes "".
                    info.SetValue(temp, dr1[k].ToString().Trim(), null);
                }
                act_mylist.Add(temp);
            }

            return act_mylist;
        }

       /// <summary>
        /// To check if the objects are serializable and matching
        /// </summary>
        /// <param name="ExpectedDTOList">Expected DTO object </param>
        /// <param name="ActualDTOList"> Actual DTO object </param>
        /// <param name="ObjectType">Type of the DTO object</param>
        /// <returns></returns>
        public bool DTO_XmlComparison(object ExpectedDTOList, object ActualDTOList, Type ObjectType)
        {
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            // Frame 1 is the calling test method, whose name prefixes the output files, so each
            // test keeps its own pair of files.
            string methodName = stackTrace.GetFrame(1).GetMethod().Name;

            XmlSerializer xmlSerializer = new XmlSerializer(ObjectType);
            // The C:\TestResults folder must exist already; StreamWriter does not create it.
            using StreamWriter expectedfile = new StreamWriter(@"C:\TestResults\"+methodName+"expected.xml");


            xmlSerializer.Serialize(expectedfile, ExpectedDTOList);
            expectedfile.Close();
            XmlSerializer xmlSerializer1 = new XmlSerializer(ObjectType);
            using StreamWriter myWriter = new StreamWriter(@"C:\TestResults\" + methodName + "actual.xml");
           

            xmlSerializer1.Serialize(myWriter, ActualDTOList);
            myWriter.Close();


            Microsoft.XmlDiffPatch.XmlDiff xmlDiff = new Microsoft.XmlDiffPatch.XmlDiff();

            // The third argument false makes the first two arguments file paths, not XML
            // fragments.
            bool result = xmlDiff.Compare(@"C:\TestResults\" + methodName + "expected.xml", @"C:\TestResults\" + methodName + "actual.xml", false);

            // A mismatch fails the test here; the return value matters only when the files match.
            Assert.AreEqual(true, result,"Expected does not match actual");

            return result;
        }



        #endregion DTO Validation

        /// <summary>
        /// Validation event handler for the schema validation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private static void ValidationEventHandler(object sender, ValidationEventArgs arg)
        {
            // Called for each validation error or warning; the last message overwrites earlier
            // ones.
            UnitTest.Errormsg.Global = arg.Message.ToString();

        }
        /// <summary>
        /// To convert Query into DataSet
        /// </summary>
        /// <param name="ConnectionString"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public DataSet ConvertQueryToDataset(string ConnectionString, string query)
        {
            // The connection is released when the method ends, even if Fill throws.
            using SqlConnection con = new SqlConnection(ConnectionString);

            con.Open();
            SqlDataAdapter sda = new SqlDataAdapter(query, con);
            DataSet ds = new DataSet();
            sda.Fill(ds);
            con.Close();
            return ds;
        }

        /// <summary>
        /// To convert dataset to string
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        public string[] ConvertDataSetToString(int condition, DataSet ds)
        {

            string[] str;


            // Condition 1 returns the first column of every row. Conditions 2 and 3 follow; any
            // other value returns null.
            if (condition == 1)
            {
                str = new string[ds.Tables[0].Rows.Count];
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {

                    str[i] = ds.Tables[0].Rows[i][0].ToString();

                }
                return str;
            }
            else if (condition == 2)
            {
                // Condition 2 sizes the array by columns and rewrites it for each row, so only the
                // last row's values remain.
                str = new string[ds.Tables[0].Columns.Count];
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                    {
                        str[j] = ds.Tables[0].Rows[i][j].ToString();

                    }
                }
                return str;
            }
            else if (condition == 3)
            {

                // Condition 3 keeps one value per row, and it is the value from the last column.
                str = new string[ds.Tables[0].Rows.Count];
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                    {


                        str[i] = ds.Tables[0].Rows[i][j].ToString();
                    }
                }
                return str;
            }
            return null;
        }
        /// <summary>
        /// COnvert dataset to string 2D array
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public string[,] ConvertDataSetToStringForCol(DataSet ds)
        {
            string[,] str;
            // Result is [row, column] of the first table, each cell as text; DBNull becomes "".
            str = new string[ds.Tables[0].Rows.Count, ds.Tables[0].Columns.Count];
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    str[i, j] = ds.Tables[0].Rows[i][j].ToString();
                }

            }
            return str;

        }

        /// <summary>
        /// To verify results between WCF and database
        /// </summary>
        /// <param name="objWCF"></param>
        /// <param name="objDB"></param>
        /// <returns></returns>
        public static bool Verify_Results(object[] objWCF, SqlDataReader objDB)
        {
            //Assuming result is true
            bool result = true;

            String s = string.Empty;

            foreach (object row in objWCF)
            {
                try
                {
                    // Read's bool result is not checked, so a reader with fewer rows than objWCF
                    // throws when a field is accessed below.
                    objDB.Read();

                }
                catch (Exception) 
                {
                    result = false;
                    return result;
                }
                System.Reflection.PropertyInfo[] myInfo = row.GetType().GetProperties();
                for (int i = 0; i < objDB.FieldCount; i++)
                {
                    // Property index is shifted by one, so the first property of each row object
                    // is skipped and property i+1 lines up with column i. Columns are looked up by
                    // that property's name.
                    s = myInfo[i + 1].Name;
                     string s1;

                    try
                    {
                        // A null property value makes ToString throw; it is caught and treated as
                        // "".
                        s1 = myInfo[i + 1].GetValue(row, null).ToString();
                    }
                    catch (NullReferenceException) 
                    { 
                        s1 = "";   
                    }

                    
                    // Equal texts go on to the next field; the first differing field returns
                    // false.
                    string s2 = objDB[s].ToString();
                    if (s2 == s1)
                        continue;
                    else
                    {
                        result = false;
                        return result;
                    }

                }

            }
            return result;

        }


        /// <summary>
        /// To verify resuilt between database and services results. String & Object.
        /// </summary>
        /// <param name="db_results"></param>
        /// <param name="srvc_results"></param>
        /// <param name="testcontext"></param>
        // TO verify results between database and service, used only for List
        #region WCF vs DB Result Validations
        public void Verify_Results_Obj(SqlDataReader db_results, object[] srvc_results, TestContext testcontext)
        {
            foreach (object temp in srvc_results)
            {
                // Rows are matched to service objects by position, so the query must order rows
                // like the service result.
                db_results.Read();
                System.Reflection.PropertyInfo[] myInfo = temp.GetType().GetProperties();

                for (int j = 0; j < db_results.FieldCount; j++)
                {

                    string db_col_value = db_results[j].ToString();
                    string srv_val;
                    try
                    {
                        // As in Verify_Results, property j+1 lines up with column j, so the first
                        // property is not compared. Here columns are read by index, not by name.
                        srv_val = myInfo[j + 1].GetValue(temp, null).ToString();
                    }
                    catch (NullReferenceException)
                    {
                        srv_val = "";
                    }

                    if ((db_col_value == null) && (srv_val == null))
                        continue;

                    // A mismatch fails the test; matching values are logged below.
                    Assert.AreEqual(db_col_value, srv_val, myInfo[j + 1].Name + " property value is not equal ");

                    testcontext.WriteLine(db_col_value + " :database value," + srv_val + " :Services value  for property " + myInfo[j + 1].Name);


                }
                testcontext.WriteLine("*********************Iteration ended ****************************");

            }
        }

        // TO verify results between database and service, used only for Dictionary
        /// <summary>
        /// To verify otuput of service with that of datareader column values. For Dictionary<int,string>
        /// </summary>
        /// <param name="db_results"></param>
        /// <param name="srvc_results"></param>
        /// <param name="testcontext"></param>
        public void Verify_Results_Dict(SqlDataReader db_results, Dictionary<int, string> srvc_results, TestContext testcontext)
        {
            int dblength = 0;
            try
            {
                foreach (KeyValuePair<int, string> temp_item in srvc_results)
                {
                    db_results.Read();


                    // Column 0 must hold the key and column 1 the value. Assert.AreEqual on object
                    // needs the same type, so the key column must come back as int here.
                    Assert.AreEqual(db_results[0], temp_item.Key, db_results.GetName(0) + " value does not matches");
                    testcontext.WriteLine(db_results[0] + " :database value," + temp_item.Key + " :Services value  for property " + db_results.GetName(0));
                    Assert.AreEqual(db_results[1], temp_item.Value, db_results.GetName(1) + "  does not matches");
                    testcontext.WriteLine(db_results[1] + " :database value," + temp_item.Value + " :Services value  for property " + db_results.GetName(1));
                    dblength++;
                }
            }
            catch { testcontext.WriteLine("Error occured during the result verification"); }
            // Rows left after the service entries are counted too, so extra database rows cause
            // the count check below to fail.
            while (db_results.Read())
            {
                dblength++;
            }

            // Only a count mismatch fails the test; value mismatches were caught above.
            if (dblength == srvc_results.Count) { }
            else
            {
                testcontext.WriteLine("The record counts for the datareader as well as service does not match, Db count is " + dblength + " and services count is " + srvc_results.Count);
                Assert.Fail("The record counts for the datareader as well as service does not match, Db count is " + dblength + " and services count is " + srvc_results.Count);
            }


        }
        /// <summary>
        /// To verify otuput of service with that of datareader column values. For Dictionary<long,string>
        /// </summary>
        /// <param name="db_results"></param>
        /// <param name="srvc_results"></param>
        /// <param name="testcontext"></param>
        public void Verify_Results_Dict_Long(SqlDataReader db_results, Dictionary<long, string> srvc_results, TestContext testcontext)
        {
            int dblength = 0;
            try
            {
                foreach (KeyValuePair<long, string> temp_item in srvc_results)
                {
                    db_results.Read();


                    // Here the key column must come back as long (bigint) for Assert.AreEqual to
                    // pass.
                    Assert.AreEqual(db_results[0], temp_item.Key, db_results.GetName(0) + " value does not matches");
                    testcontext.WriteLine(db_results[0] + " :database value," + temp_item.Key + " :Services value  for property " + db_results.GetName(0));
                    Assert.AreEqual(db_results[1], temp_item.Value, db_results.GetName(1) + "  does not matches");
                    testcontext.WriteLine(db_results[1] + " :database value," + temp_item.Value + " :Services value  for property " + db_results.GetName(1));
                    dblength++;
                    testcontext.WriteLine("****************************************End of Iteration*****************************************************");
                }
            }
            catch { testcontext.WriteLine("Error occured during the result verification"); }
            while (db_results.Read())
            {
                dblength++;
            }

            if (dblength == srvc_results.Count) { }
            else
            {
                testcontext.WriteLine("The record counts for the datareader as well as service does not match, Db count is " + dblength + " and services count is " + srvc_results.Count);
                Assert.Fail("The record counts for the datareader as well as service does not match, Db count is " + dblength + " and services count is " + srvc_results.Count);
            }
            testcontext.WriteLine("****************************************End of Verification for *****************************************************");

        }
        /// <summary>
        /// To validate when service returns only 1 value
        /// </summary>
        /// <param name="db_results"></param>
        /// <param name="srvc_results"></param>
        /// <param name="testcontext"></param>
        public void Verify_Results_String(SqlDataReader db_results, string srvc_results, TestContext testcontext)
        {
            try
            {
                db_results.Read();


                // A mismatch or an empty reader is logged and then fails the test.
                Assert.AreEqual(db_results[0], srvc_results, "Value does not matches");
                testcontext.WriteLine(db_results[0] + " :database value," + srvc_results + " :Services value ");

            }
            catch { testcontext.WriteLine("Error occured during the result verification"); throw; }


        }


        // TO verify results between database and service, used only for Dictionaries
        /// <summary>
        /// To verify output of service with that of datareader column values. For Dictionary<string,string>
        /// </summary>
        /// <param name="db_results"></param>
        /// <param name="srvc_results"></param>
        /// <param name="testcontext"></param>
        public void Verify_Results_Dict_String(SqlDataReader db_results, Dictionary<string, string> srvc_results, TestContext testcontext)
        {
            int dblength = 0;
            try
            {
                foreach (KeyValuePair<string, string> temp_item in srvc_results)
                {
                    db_results.Read();


                    // The key column must come back as a string for the object comparison to pass.
                    Assert.AreEqual(db_results[0], temp_item.Key, db_results.GetName(0) + " value does not matches");
                    testcontext.WriteLine(db_results[0] + " :database value," + temp_item.Key + " :Services value  for property " + db_results.GetName(0));
                    Assert.AreEqual(db_results[1], temp_item.Value, db_results.GetName(1) + "  does not matches");
                    testcontext.WriteLine(db_results[1] + " :database value," + temp_item.Value + " :Services value  for property " + db_results.GetName(1));
                    dblength++;
                }
            }
            catch { testcontext.WriteLine("Error occured during the result verification"); }
            while (db_results.Read())
            {
                dblength++;
            }

            if (dblength == srvc_results.Count) { }
            else
            {
                testcontext.WriteLine("The record counts for the datareader as well as service does not match, Db count is " + dblength + " and services count is " + srvc_results.Count);
                Assert.Fail("The record counts for the datareader as well as service does not match, Db count is " + dblength + " and services count is " + srvc_results.Count);
            }


        }
        #endregion WCF vs DB Result Validations

        #region WCF NULL Validations
        /// <summary>
        /// To convert "" into Null. Int
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public int? Verify_Null(string str)
        {
            // Only the empty string maps to null. A null input makes Convert.ToInt32 return 0, and
            // non-numeric text throws FormatException.
            if (str == "")
                return null;
            else
                return Convert.ToInt32(str);
        }
        /// <summary>
        /// To convert "" into Null. DateTime
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public DateTime? Verify_Null_DT(string str)
        {
            // Null input gives DateTime.MinValue; text is parsed with the current culture.
            if (str == "")
                return null;
            else
                return Convert.ToDateTime(str);
        }
        /// <summary>
        /// To convert "" into Null. String
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string Verify_Null_String(string str)
        {
            // Null passes through unchanged, so both null and "" give null.
            if (str == "")
                return null;
            else
                return str;
        }
        #endregion WCF NULL Validations
        /// <summary>
        /// To convert Query into DataTable
        /// </summary>
        /// <param name="ConnString"></param>
        /// <param name="Query"></param>
        /// <returns></returns>
        public DataTable GetDataTable(string ConnString, string Query)
        {
            //Fetch DataTable
            using SqlConnection connection = new SqlConnection(ConnString);
            connection.Open();
            SqlDataAdapter adapter = new SqlDataAdapter(Query, connection);
            DataSet dataSet = new DataSet();
            adapter.Fill(dataSet);
            // Only the first result set is returned. A query that returns no result set makes this
            // index throw.
            DataTable dataTable = dataSet.Tables[0];
            // The using declaration above releases the connection if Fill or this index throws.
            connection.Close();
            return dataTable;

        }

        /// <summary>
        /// Holds the last schema validation message for Verify_Schema; null means no error was
        /// reported.
        /// </summary>
        public class Errormsg
        {

            [ThreadStatic]
            public static string Global = null;
        }

    }
}
