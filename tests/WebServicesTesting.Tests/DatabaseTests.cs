/*
 * Seeds a temporary SQLite file with two Person rows and one Account row, starts a TdsServer over
 * that file once for the class, and then drives the UnitTest database helpers and the database
 * validation rules through SqlClient connections to it. Every test reads the shared static
 * connection string and never changes the seeded data, so tests can run in any order. The helper
 * checks work straight on readers and connection strings. The rule tests go through
 * RuleTests.Extract and RuleTests.Validate and read the results the rules leave in the web test
 * context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.VisualStudio.TestTools.WebTesting;
using WebServicesTesting.Automation;
using WebServicesTesting.Automation.WebTest.ExtractionRules;
using WebServicesTesting.Automation.WebTest.ValidationRules;
using WebServicesTesting.Stubs.SqlServer;

namespace WebServicesTesting.Tests
{
    /// <summary>
    /// A service result row: its first property is skipped by Verify_Results and Verify_Results_Obj.
    /// </summary>
    public class PersonRow
    {
        public object ExtensionData { get; set; }
        /// <summary>
        /// Name and Age are compared, in this order, with the two columns that the tests select as
        /// "Name, Age".
        /// </summary>
        public string Name { get; set; }
        public string Age { get; set; }
    }

    /// <summary>
    /// Database helpers and rules against the SQL Server stand-in, started once for this class on a free port.
    /// </summary>
    [TestClass]
    public class DatabaseTests
    {
        /// <summary>
        /// Two Person elements whose Id and Name match the seeded rows in Id order. So the grid
        /// matches "ORDER BY Id" but not "ORDER BY Id DESC", and RowCountExtraction counts 2.
        /// </summary>
        private const string PeopleResult = "<GetPeopleResponse xmlns='http://tempuri.org/'><GetPeopleResult>" +
            "<Person><Id>1</Id><Name>Bob</Name></Person><Person><Id>2</Id><Name>Ann</Name></Person></GetPeopleResult></GetPeopleResponse>";

        /// <summary>
        /// Set once in StartServer and read by every test; StopServer disposes it after the last
        /// test in the class.
        /// </summary>
        private static TdsServer server;
        private static string connString;
        /// <summary>
        /// MSTest builds a new class instance for each test, so each test gets its own helper.
        /// </summary>
        private UnitTest helper = new UnitTest();

        /// <summary>
        /// Assigned by MSTest before each test and passed on to the Verify_Results_* helpers.
        /// </summary>
        public TestContext TestContext { get; set; }

        [ClassInitialize]
        public static void StartServer(TestContext context)
        {
            // GetTempFileName creates an empty file, which SQLite opens as a new, empty database.
            string file = Path.GetTempFileName();
            // The using block closes the seeding connection before the server is given the file.
            using (SqliteConnection seed = new SqliteConnection("Data Source=" + file))
            {
                seed.Open();
                SqliteCommand create = seed.CreateCommand();
                // Account.Number is BIGINT so that MAX(Number) comes back as a 64-bit value in the
                // aggregate test.
                create.CommandText = "CREATE TABLE Person (Id INT, Name NVARCHAR(50), Age INT, City NVARCHAR(50));" +
                    "CREATE TABLE Account (Number BIGINT, Owner NVARCHAR(50));";
                create.ExecuteNonQuery();
                // Ids 1 and 2 with ages 30 and 25. Almost every assertion below relies on these
                // exact values and on Id order.
                object[][] people = { new object[] { 1, "Bob", 30, "Oslo" }, new object[] { 2, "Ann", 25, "Rome" } };
                foreach (object[] person in people)
                {
                    SqliteCommand insert = seed.CreateCommand();
                    insert.CommandText = "INSERT INTO Person VALUES ($id, $name, $age, $city)";
                    insert.Parameters.AddWithValue("$id", person[0]);
                    insert.Parameters.AddWithValue("$name", person[1]);
                    insert.Parameters.AddWithValue("$age", person[2]);
                    insert.Parameters.AddWithValue("$city", person[3]);
                    insert.ExecuteNonQuery();
                }
                SqliteCommand account = seed.CreateCommand();
                account.CommandText = "INSERT INTO Account VALUES ($number, $owner)";
                // 5000000000 is larger than Int32.MaxValue (2147483647), so the value only
                // survives the round trip if it is read as Int64.
                account.Parameters.AddWithValue("$number", 5000000000L);
                account.Parameters.AddWithValue("$owner", "Bob");
                account.ExecuteNonQuery();
            }
            // Port 0 leaves the choice to the server, so the real port is read back from
            // server.Port on the next line.
            server = new TdsServer(0, file);
            // The string ends in ';', so a test can append extra keywords such as pool size
            // directly.
            connString = "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=any;";
        }

        [ClassCleanup]
        public static void StopServer()
        {
            server.Dispose();
        }

        /// <summary>
        /// Each call opens its own connection. CloseConnection ties the connection's life to the
        /// reader, so the callers' using blocks close both.
        /// </summary>
        private static SqlDataReader Read(string query)
        {
            SqlConnection connection = new SqlConnection(connString);
            connection.Open();
            return new SqlCommand(query, connection).ExecuteReader(CommandBehavior.CloseConnection);
        }

        [TestMethod]
        public void Verify_DbRows_AfterInsertUpdateDelete()
        {
            // The expected text is the selected columns joined by commas; the row with Id 1 holds
            // 30, so this passes.
            this.helper.Verify_DbInsert(connString, "SELECT Name, Age FROM Person WHERE Id = 1", "Bob,30");
            // The same row with ", " as separator also passes, so spacing after the comma does not
            // affect the update check.
            this.helper.Verify_DBUpdate(connString, "SELECT Name, Age FROM Person WHERE Id = 1", "Bob, 30");
            // No row has Id 99, so the delete check passes.
            this.helper.Verify_DBDelete(connString, "SELECT * FROM Person WHERE Id = 99");

            // Age 31 differs from the stored 30, so the insert check fails.
            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.Verify_DbInsert(connString, "SELECT Name, Age FROM Person WHERE Id = 1", "Bob,31"));
            // The row with Id 1 still exists, so the delete check fails.
            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.Verify_DBDelete(connString, "SELECT * FROM Person WHERE Id = 1"));
            Assert.ThrowsExactly<NullReferenceException>(() => this.helper.Verify_DbInsert(connString, "SELECT Name FROM Person WHERE Id = 99", ""));
        }

        [TestMethod]
        public void Verify_Dataset_MatchingRowsPass_DifferingRowFails()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "Bob");
            table.Rows.Add(2, "Ann");
            DataSet expected = new DataSet();
            expected.Tables.Add(table);
            // The expected set holds the same two rows in the order the query returns them, so the
            // comparison passes.
            this.helper.Verify_Dataset(connString, "SELECT Id, Name FROM Person ORDER BY Id", expected);

            // The table object is the one inside the expected set, so changing a single Name cell
            // is enough to make the next comparison fail.
            table.Rows[1][1] = "Eve";
            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.Verify_Dataset(connString, "SELECT Id, Name FROM Person ORDER BY Id", expected));
        }

        [TestMethod]
        public void ConvertQueryToDataset_FillsTheQueryRows()
        {
            DataSet people = this.helper.ConvertQueryToDataset(connString, "SELECT Name FROM Person ORDER BY Id");

            // Condition 1 of ConvertDataSetToString returns the first column of every row, which
            // here is the names in Id order.
            CollectionAssert.AreEqual(new[] { "Bob", "Ann" }, this.helper.ConvertDataSetToString(1, people));
        }

        [TestMethod]
        public void StandIn_MaxOverBigintIsInt64_AndTheNextQueryIsAnswered()
        {
            // AreEqual compares boxed objects, so a long 5000000000 only matches if the reader
            // returns an Int64 for the aggregate.
            using (SqlDataReader reader = Read("SELECT MAX(Number) AS Top1 FROM Account"))
            {
                Assert.IsTrue(reader.Read());
                Assert.AreEqual(5000000000L, reader["Top1"]);
            }
            // A second query on a new connection must still be answered after the aggregate one.
            // COUNT(*) must arrive as Int32 to equal the boxed 2.
            using (SqlDataReader reader = Read("SELECT COUNT(*) FROM Person"))
            {
                Assert.IsTrue(reader.Read());
                Assert.AreEqual(2, reader[0]);
            }
        }

        [TestMethod]
        public void Verify_Results_TrueForMatchingRows_FalseForDifferingField()
        {
            // The service rows are listed in the order of the query's ORDER BY Id.
            object[] service = { new PersonRow { Name = "Bob", Age = "30" }, new PersonRow { Name = "Ann", Age = "25" } };
            using (SqlDataReader reader = Read("SELECT Name, Age FROM Person ORDER BY Id"))
            {
                // Verify_Results is static and returns a bool instead of asserting.
                Assert.IsTrue(UnitTest.Verify_Results(service, reader));
            }

            ((PersonRow)service[1]).Age = "26";
            using (SqlDataReader reader = Read("SELECT Name, Age FROM Person ORDER BY Id"))
            {
                // Only the second row's Age differs (26 against 25), and that alone turns the
                // result false.
                Assert.IsFalse(UnitTest.Verify_Results(service, reader));
            }
        }

        [TestMethod]
        public void Verify_Results_Dict_MatchingRowsPass_ExtraDatabaseRowFails()
        {
            using (SqlDataReader reader = Read("SELECT Id, Name FROM Person ORDER BY Id"))
            {
                // The key comes from the first column and the value from the second; both rows
                // must match.
                this.helper.Verify_Results_Dict(reader, new Dictionary<int, string> { { 1, "Bob" }, { 2, "Ann" } }, this.TestContext);
            }
            using (SqlDataReader reader = Read("SELECT Number, Owner FROM Account"))
            {
                // The Long variant reads a BIGINT key; 5000000000 would overflow the int key of
                // the plain variant.
                this.helper.Verify_Results_Dict_Long(reader, new Dictionary<long, string> { { 5000000000L, "Bob" } }, this.TestContext);
            }
            using (SqlDataReader reader = Read("SELECT Name, City FROM Person ORDER BY Id"))
            {
                // The String variant takes string keys, here the name paired with the city.
                this.helper.Verify_Results_Dict_String(reader, new Dictionary<string, string> { { "Bob", "Oslo" }, { "Ann", "Rome" } }, this.TestContext);
            }

            using (SqlDataReader reader = Read("SELECT Id, Name FROM Person ORDER BY Id"))
            {
                // The dictionary has one entry while the query returns two rows, so the helper
                // fails on the count before comparing values.
                AssertFailedException failure = Assert.ThrowsExactly<AssertFailedException>(
                    () => this.helper.Verify_Results_Dict(reader, new Dictionary<int, string> { { 1, "Bob" } }, this.TestContext));
                StringAssert.Contains(failure.Message, "Db count is 2 and services count is 1");
            }
        }

        [TestMethod]
        public void Verify_Results_ObjAndString_MatchingRowsPass_DifferingValueOrEmptyReaderFails()
        {
            object[] service = { new PersonRow { Name = "Bob", Age = "30" }, new PersonRow { Name = "Ann", Age = "25" } };
            using (SqlDataReader reader = Read("SELECT Name, Age FROM Person ORDER BY Id"))
            {
                // Passes, and the next line shows that the helper reads the reader through to its
                // end.
                this.helper.Verify_Results_Obj(reader, service, this.TestContext);
                Assert.IsFalse(reader.Read());
            }
            ((PersonRow)service[1]).Age = "99";
            using (SqlDataReader reader = Read("SELECT Name, Age FROM Person ORDER BY Id"))
            {
                // Age is now 99 against 25 in the second row. The failure message names the Age
                // property.
                StringAssert.Contains(Assert.ThrowsExactly<AssertFailedException>(
                    () => this.helper.Verify_Results_Obj(reader, service, this.TestContext)).Message, "Age property value is not equal");
            }
            using (SqlDataReader reader = Read("SELECT Name FROM Person ORDER BY Id"))
            {
                // Verify_Results_String leaves the reader on the first row, as the next line's
                // read of reader[0] shows.
                this.helper.Verify_Results_String(reader, "Bob", this.TestContext);
                Assert.AreEqual("Bob", reader[0]);
            }
            using (SqlDataReader reader = Read("SELECT Name FROM Person ORDER BY Id"))
            {
                // Only the first row is compared, so the second row's name fails even though it is
                // in the result.
                Assert.ThrowsExactly<AssertFailedException>(() => this.helper.Verify_Results_String(reader, "Ann", this.TestContext));
            }
            using (SqlDataReader reader = Read("SELECT Name FROM Person WHERE Id = 99"))
            {
                Assert.ThrowsExactly<InvalidOperationException>(() => this.helper.Verify_Results_String(reader, "Bob", this.TestContext));
            }
        }

        [TestMethod]
        public void ParameterExtraction_WithInsertAndUpdateValidation()
        {
            // Fills "Params" with the request's GetAge children as "name - …, age - 30", for the
            // validations below to use.
            WebTest webTest = new WebTest();
            RuleTests.Extract(new ParameterExtraction { XPathExpression = "GetAge", ContextParam = "Params" }, webTest, RuleTests.Soap(RuleTests.AgeRequest), "");

            // The rule writes "True" or "False" to ContextParam + "Validation". Row 1 holds the
            // same name and age, so the result is "True".
            RuleTests.Validate(new DbInsertValidation { ContextParam = "Params", ConnString = connString, Query = "SELECT Name, Age FROM Person WHERE Id = 1" }, webTest, "", "");
            Assert.AreEqual("True", webTest.Context["ParamsValidation"]);
            // Row 2 has a different name and age. The result overwrites the same key with "False".
            RuleTests.Validate(new UpdateDbValidation { ContextParam = "Params", ConnString = connString, Query = "SELECT Name, Age FROM Person WHERE Id = 2" }, webTest, "", "");
            Assert.AreEqual("False", webTest.Context["ParamsValidation"]);

            // A non-numeric second value; the query returns the same text as a literal column, so
            // the update check also matches text that is not a number.
            webTest.Context["Params"] = "name - Bob, born - 1994-05-01";
            RuleTests.Validate(new UpdateDbValidation { ContextParam = "Params", ConnString = connString, Query = "SELECT Name, '1994-05-01' FROM Person WHERE Id = 1" }, webTest, "", "");
            Assert.AreEqual("True", webTest.Context["ParamsValidation"]);
        }

        [TestMethod]
        public void DbValidationRules_ReleaseTheirConnection_OnAPoolOfOne()
        {
            // One pooled connection and a 2-second connect timeout. If a rule kept its connection
            // open, its second run would wait for the pool and fail.
            string poolOfOne = connString + "Max Pool Size=1;Connect Timeout=2;";
            WebTest webTest = new WebTest();
            // Params feeds the insert and update rules, and Rows = 1 feeds RowValidation, whose
            // query returns only the row with Id 1.
            webTest.Context["Params"] = "name - Bob, age - 30";
            webTest.Context["Rows"] = 1;
            ValidationRule[] rules =
            {
                new DbInsertValidation { ContextParam = "Params", ConnString = poolOfOne, Query = "SELECT Name, Age FROM Person WHERE Id = 1" },
                new UpdateDbValidation { ContextParam = "Params", ConnString = poolOfOne, Query = "SELECT Name, Age FROM Person WHERE Id = 1" },
                new DeleteDbValidation { ContextParam = "Delete", ConnString = poolOfOne, Query = "SELECT * FROM Person WHERE Id = 99" },
                new RowValidation { ContextParam = "Rows", ConnString = poolOfOne, Query = "SELECT * FROM Person WHERE Id = 1" },
                new DataSetValidation { XPathExpression = "GetPeopleResult", ContextParam = "People", ConnString = poolOfOne, Query = "SELECT Id, Name FROM Person ORDER BY Id" },
            };
            foreach (ValidationRule rule in rules)
            {
                // Each rule runs twice on the same pool, so a connection that was not released
                // shows up on the second run.
                for (int run = 0; run < 2; run++)
                {
                    // Every rule gets the same SOAP response. Only DataSetValidation reads its
                    // GetPeopleResult grid.
                    ValidationEventArgs e = RuleTests.Validate(rule, webTest, "", RuleTests.Soap(PeopleResult));
                    // The rule name and its message are part of the assertion text, so a failure
                    // shows which rule broke and why.
                    Assert.IsTrue(e.IsValid, rule.GetType().Name + ": " + e.Message);
                }
            }
        }

        [TestMethod]
        public void DbValidation_NoRowsOrBadQuery_MakesTheRuleInvalid()
        {
            WebTest webTest = new WebTest();
            webTest.Context["Params"] = "name - Bob, age - 30";

            // A query with no rows makes the insert rule invalid.
            Assert.IsFalse(RuleTests.Validate(new DbInsertValidation { ContextParam = "Params", ConnString = connString, Query = "SELECT Name FROM Person WHERE Id = 99" }, webTest, "", "").IsValid);
            // An unknown table makes the query fail. The rule reports this as invalid and keeps
            // the database error text in its message.
            ValidationEventArgs bad = RuleTests.Validate(new RowValidation { ContextParam = "Params", ConnString = connString, Query = "SELECT * FROM Nobody" }, webTest, "", "");
            Assert.IsFalse(bad.IsValid);
            StringAssert.Contains(bad.Message, "no such table: Nobody");
        }

        [TestMethod]
        public void DeleteDbValidation_TrueWhenNoRowIsLeft()
        {
            WebTest webTest = new WebTest();
            RuleTests.Validate(new DeleteDbValidation { ContextParam = "Delete", ConnString = connString, Query = "SELECT * FROM Person WHERE Id = 99" }, webTest, "", "");
            // The key is ContextParam + "Validation", here "DeleteValidation"; with no row left
            // the result is "True".
            Assert.AreEqual("True", webTest.Context["DeleteValidation"]);

            // The row with Id 1 exists, so the same key now holds "False".
            RuleTests.Validate(new DeleteDbValidation { ContextParam = "Delete", ConnString = connString, Query = "SELECT * FROM Person WHERE Id = 1" }, webTest, "", "");
            Assert.AreEqual("False", webTest.Context["DeleteValidation"]);
        }

        [TestMethod]
        public void RowCountExtraction_ValidatedAgainstQueryRows()
        {
            WebTest webTest = new WebTest();
            RuleTests.Extract(new RowCountExtraction { XPathExpression = "GetPeopleResult", ContextParam = "Rows" }, webTest, "", RuleTests.Soap(PeopleResult));
            // The count is stored as an int, not as text: two Person elements give 2.
            Assert.AreEqual(2, webTest.Context["Rows"]);

            RuleTests.Validate(new RowValidation { ContextParam = "Rows", ConnString = connString, Query = "SELECT * FROM Person" }, webTest, "", "");
            // Two rows in the table against the extracted 2 give "True"; the filtered query
            // returns 1 row and gives "False".
            Assert.AreEqual("True", webTest.Context["RowsValidation"]);
            RuleTests.Validate(new RowValidation { ContextParam = "Rows", ConnString = connString, Query = "SELECT * FROM Person WHERE Id = 1" }, webTest, "", "");
            Assert.AreEqual("False", webTest.Context["RowsValidation"]);
        }

        [TestMethod]
        public void DataSetValidation_ResponseGridAgainstQueryRows()
        {
            WebTest webTest = new WebTest();
            RuleTests.Validate(new DataSetValidation { XPathExpression = "GetPeopleResult", ContextParam = "People", ConnString = connString, Query = "SELECT Id, Name FROM Person ORDER BY Id" }, webTest, "", RuleTests.Soap(PeopleResult));
            Assert.AreEqual("True", webTest.Context["PeopleValidation"]);

            RuleTests.Validate(new DataSetValidation { XPathExpression = "GetPeopleResult", ContextParam = "People", ConnString = connString, Query = "SELECT Id, Name FROM Person ORDER BY Id DESC" }, webTest, "", RuleTests.Soap(PeopleResult));
            // On a mismatch this rule writes "Fail", not "False" as the other rules do; descending
            // order puts Id 2 first and breaks the match.
            Assert.AreEqual("Fail", webTest.Context["PeopleValidation"]);
        }
    }
}
