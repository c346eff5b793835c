/*
 * Tests the UnitTest helper methods that need no database: string and array comparison, DataSet
 * conversion, XSD validation, reflection on method signatures, file existence, copying objects and
 * rows into DTOs, XML comparison of objects, and parsing empty text to null. AgeService, Person
 * and PersonSource are small fixtures for the reflection and DTO tests. People() builds the
 * DataSet that the conversion tests share. RuleTests reuses AgeSchema and WriteTempFile, so
 * changing either one changes those tests too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WebServicesTesting.Automation;

namespace WebServicesTesting.Tests
{
    /// <summary>
    /// GetAge takes an int and a string and returns a string, which is the signature the prototype
    /// test expects.
    /// </summary>
    public class AgeService
    {
        public string GetAge(int id, string name)
        {
            return name;
        }
    }

    /// <summary>
    /// String properties, so the DTO helpers must turn source values into trimmed text.
    /// </summary>
    public class Person
    {
        public string Name { get; set; }
        public string Age { get; set; }
    }

    /// <summary>
    /// Object-typed properties, so a test can pass null and padded text into the copy.
    /// </summary>
    public class PersonSource
    {
        public object Name { get; set; }
        public object Age { get; set; }
    }

    [TestClass]
    public class UnitTestHelperTests
    {
        /// <summary>
        /// Declares one GetAge element whose only child, age, must be an xs:int, so "30" is valid
        /// and "old" is not.
        /// </summary>
        internal const string AgeSchema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='http://tempuri.org/' elementFormDefault='qualified'>" +
            "<xs:element name='GetAge'><xs:complexType><xs:sequence><xs:element name='age' type='xs:int'/></xs:sequence></xs:complexType></xs:element>" +
            "</xs:schema>";

        private UnitTest helper = new UnitTest();

        /// <summary>
        /// The files are left in the temp folder after the test.
        /// </summary>
        internal static string WriteTempFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Two rows with an int Age column, so the conversion helpers must render numbers as text.
        /// </summary>
        private static DataSet People()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add("Bob", 30);
            table.Rows.Add("Ann", 25);
            DataSet set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        [TestMethod]
        public void CompareString_TrimmedStringsAndArraysMatch_DifferencesFail()
        {
            // Both sides are trimmed before comparing, for single strings and for arrays element
            // by element.
            this.helper.CompareString(1, " 30 ", "30");
            this.helper.CompareString(1, new[] { "a ", "b" }, new[] { "a", "b" });
            // An array against a single string compares only the first element: "30" matches "30 "
            // even though a second element follows.
            this.helper.CompareString(1, new[] { "30", "x" }, "30 ");

            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.CompareString(1, "30", "31"));
            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.CompareString(1, new[] { "a", "b" }, new[] { "a", "c" }));
            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.CompareString(1, new[] { "30" }, "31"));
        }

        [TestMethod]
        public void CompareDictionaryWithExpectedArray_ChecksEveryRow_DifferingValueOrMissingKeyFails()
        {
            Dictionary<int, string> actual = new Dictionary<int, string> { { 1, "a" }, { 2, "b" }, { 3, "c" } };
            // Each row of the array holds a key as text and its expected value; all three rows
            // must match.
            this.helper.CompareDictionaryWithExpectedArray(actual, new string[,] { { "1", "a" }, { "2", "b" }, { "3", "c" } });

            AssertFailedException failure = Assert.ThrowsExactly<AssertFailedException>(
                () => this.helper.CompareDictionaryWithExpectedArray(actual, new string[,] { { "1", "a" }, { "2", "b" }, { "3", "x" } }));
            StringAssert.Contains(failure.Message, "Expected dictionary value doesn't match");
            failure = Assert.ThrowsExactly<AssertFailedException>(
                () => this.helper.CompareDictionaryWithExpectedArray(actual, new string[,] { { "1", "a" }, { "4", "d" } }));
            StringAssert.Contains(failure.Message, "Expected dictionary key doesnt match");
        }

        [TestMethod]
        public void ConvertDataSet_ConditionsAndColumns_GiveTheDocumentedCells()
        {
            DataSet people = People();

            // Condition 1 gives the first column of every row; 2 gives the cells of the last row;
            // 3 gives the second column; 4 gives null.
            CollectionAssert.AreEqual(new[] { "Bob", "Ann" }, this.helper.ConvertDataSetToString(1, people));
            CollectionAssert.AreEqual(new[] { "Ann", "25" }, this.helper.ConvertDataSetToString(2, people));
            CollectionAssert.AreEqual(new[] { "30", "25" }, this.helper.ConvertDataSetToString(3, people));
            Assert.IsNull(this.helper.ConvertDataSetToString(4, people));
            // The column form returns a two-dimensional array with one row per data row and one
            // column per data column.
            CollectionAssert.AreEqual(new string[,] { { "Bob", "30" }, { "Ann", "25" } }, this.helper.ConvertDataSetToStringForCol(people));

            // The expected count comes first; 3 against the table's 2 fails.
            this.helper.Verify_RowCountDataSet(2, people.Tables[0].Rows.Count);
            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.Verify_RowCountDataSet(3, people.Tables[0].Rows.Count));
        }

        [TestMethod]
        public void Verify_Schema_ValidRequestPasses_BrokenRequestOrMissingXsdFails()
        {
            string xsd = WriteTempFile(AgeSchema);

            Assert.IsTrue(this.helper.Verify_Schema("http://tempuri.org/", xsd, "<GetAge xmlns='http://tempuri.org/'><age>30</age></GetAge>"));
            Assert.IsFalse(this.helper.Verify_Schema("http://tempuri.org/", xsd, "<GetAge xmlns='http://tempuri.org/'><age>old</age></GetAge>"));
            // A missing schema file gives false instead of an exception.
            Assert.IsFalse(this.helper.Verify_Schema("http://tempuri.org/", xsd + ".missing", "<GetAge xmlns='http://tempuri.org/'><age>30</age></GetAge>"));
        }

        [TestMethod]
        public void Verify_methodPrototype_MatchingPrototypePasses_EachMismatchFailsWithItsMessage()
        {
            AgeService service = new AgeService();
            // The parameter types are the full type names joined by commas, with no spaces.
            this.helper.Verify_methodPrototype(service, "GetAge", "System.Int32,System.String", "System.String");

            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.Verify_methodPrototype(service, "GetName", "System.Int32", "System.String"));
            StringAssert.Contains(Assert.ThrowsExactly<AssertFailedException>(
                () => this.helper.Verify_methodPrototype(service, "GetAge", "System.Int32", "System.String")).Message, "Parametr does not match");
            StringAssert.Contains(Assert.ThrowsExactly<AssertFailedException>(
                () => this.helper.Verify_methodPrototype(service, "GetAge", "System.Int32,System.String", "System.Int32")).Message, "Return Type does not match");
            StringAssert.Contains(Assert.ThrowsExactly<AssertFailedException>(
                () => this.helper.Verify_methodPrototype(service, "GetAge", "System.Int32", "System.Int32")).Message, "Parametr && Return Type does not match");
        }

        [TestMethod]
        public void Verify_MethodExistence_TrueOnlyWhenEveryNameExists()
        {
            // Inherited methods such as ToString count as existing; one missing name makes the
            // result false.
            Assert.IsTrue(this.helper.Verify_MethodExistence(new AgeService(), new List<string> { "GetAge", "ToString" }));
            Assert.IsFalse(this.helper.Verify_MethodExistence(new AgeService(), new List<string> { "GetAge", "GetName" }));
        }

        [TestMethod]
        public void Verify_FileCreation_ExistingFilePasses_MissingFileFails()
        {
            string path = WriteTempFile("x");
            this.helper.Verify_FileCreation(path);

            Assert.ThrowsExactly<AssertFailedException>(() => this.helper.Verify_FileCreation(path + ".missing"));
        }

        [TestMethod]
        public void DTO_Populate_CopiesTrimmedTextAndTurnsNullIntoEmpty()
        {
            // The padded name is trimmed and the null age becomes empty text. The result is a list
            // even though a single object is copied.
            List<Person> fromObject = this.helper.DTO_PopulateObject<Person>(new PersonSource { Name = " Bob ", Age = null }, new Person());
            Assert.AreEqual("Bob", fromObject[0].Name);
            Assert.AreEqual("", fromObject[0].Age);

            // One DTO per row in row order, with the int age turned into "25".
            List<Person> fromRows = this.helper.DTO_PopulateDBResults<Person>(People().Tables[0]);
            Assert.AreEqual(2, fromRows.Count);
            Assert.AreEqual("Ann", fromRows[1].Name);
            Assert.AreEqual("25", fromRows[1].Age);
        }

        [TestMethod]
        public void DTO_XmlComparison_EqualObjectsPass_DifferentObjectsFail()
        {
            // Equal objects return true; objects that differ throw an assertion failure instead of
            // returning false.
            Assert.IsTrue(this.helper.DTO_XmlComparison(new Person { Name = "Bob", Age = "30" }, new Person { Name = "Bob", Age = "30" }, typeof(Person)));

            Assert.ThrowsExactly<AssertFailedException>(
                () => this.helper.DTO_XmlComparison(new Person { Name = "Bob", Age = "30" }, new Person { Name = "Bob", Age = "31" }, typeof(Person)));
        }

        [TestMethod]
        public void Verify_Null_EmptyTextIsNull_OtherTextIsConverted()
        {
            Assert.IsNull(this.helper.Verify_Null(""));
            // Non-empty text is converted to an int, so it equals the boxed 5.
            Assert.AreEqual(5, this.helper.Verify_Null("5"));
            Assert.IsNull(this.helper.Verify_Null_DT(""));
            Assert.AreEqual(new DateTime(2024, 1, 2), this.helper.Verify_Null_DT("2024-01-02"));
            Assert.IsNull(this.helper.Verify_Null_String(""));
            Assert.AreEqual("a", this.helper.Verify_Null_String("a"));
        }
    }
}
