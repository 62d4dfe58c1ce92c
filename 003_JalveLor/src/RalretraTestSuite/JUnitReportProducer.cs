/*
 * Builds a JUnit-style XML report in memory and writes it to a file. Init names the suite and
 * clears the single testsuite element (creating it and the XML declaration on first use). Each
 * AddTestResult call appends one testcase child, and Save writes the document as "<suite
 * name>.xml" under OutputFolder. Init must run before AddTestResult or SaveTests, because the
 * testsuite element only exists after it. While Active is false, AddTestResult records nothing and
 * Save writes nothing.
 */
using System;
using System.Linq;
using System.Xml;
using JalveLor.Interfaces;

namespace JalveLor.RalretraTestSuite
{
    public class JUnitReportProducer : IJUnitReportProducer
    {
        private readonly XmlDocument _xmlDocument = new();
        private string _testSuiteName = string.Empty;
        private XmlElement _testSuiteElement = null;
        /// <summary>
        /// Counts AddTestResult calls made while active; SaveTests writes it as the "tests"
        /// attribute, and Init resets it.
        /// </summary>
        private int _count = 0;
        private bool _active;

        public string OutputFolder { get; set; } = string.Empty;

        public bool Active
        {
            get => _active;
            // Turning the producer off also clears OutputFolder, so after switching it back on,
            // Save does nothing until a folder is set again.
            set
            {
                _active = value;
                if (!_active)
                {
                    OutputFolder = string.Empty;
                }
            }
        }

        public void Init(string testSuiteName)
        {
            _testSuiteName = testSuiteName;
            _count = 0;
            if (_testSuiteElement == null)
            {

                _testSuiteElement = _xmlDocument.CreateElement(string.Empty, "testsuite", string.Empty);
                _xmlDocument.AppendChild(_testSuiteElement);
                var newXmlDeclaration = _xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
                _xmlDocument.InsertBefore(newXmlDeclaration, _testSuiteElement);
            }
            else
            {
                // RemoveAll on an XmlElement drops its attributes as well as its children, so a
                // reused suite loses both the old test cases and the previous "tests" attribute.
                _testSuiteElement.RemoveAll();
            }
        }

        public void Save()
        {
            if (!Active || string.IsNullOrEmpty(this.OutputFolder))
            {
                return;
            }

            if (!Directory.Exists(OutputFolder))
            {
                Directory.CreateDirectory(OutputFolder);
            }

            // File.Create overwrites any existing report with the same suite name.
            using var outputStream = File.Create(@$"{OutputFolder}{Path.DirectorySeparatorChar}{_testSuiteName}.xml");
            SaveTests(outputStream);
        }

        public void AddTestResult(string fileName, string testCaseName, string assertName, TestResult result, string failDescription)
        {
            if (!Active)
            {
                return;
            }

            var classnameAttribute = _xmlDocument.CreateAttribute("classname");
            var fileInfo = new FileInfo(fileName);
            var fileNameWithoutExtension = fileInfo.Name;
            // Replace removes every occurrence of the extension text, e.g. "Motor.test.xml" gives
            // "Motor.test", and the classname becomes "Motor.test.<testCaseName>".
            if (!string.IsNullOrWhiteSpace(fileInfo.Extension))
            {
                fileNameWithoutExtension = fileNameWithoutExtension.Replace(fileInfo.Extension, string.Empty);
            }

            classnameAttribute.Value = fileNameWithoutExtension + "." + testCaseName;
            var nameAttribute = _xmlDocument.CreateAttribute("name");
            nameAttribute.Value = assertName;

            var testCaseElement = _xmlDocument.CreateElement(string.Empty, "testcase", string.Empty);
            _count++;
            switch (result)
            {
                case TestResult.Pass:
                    {
                        testCaseElement.Attributes.Append(classnameAttribute);
                        testCaseElement.Attributes.Append(nameAttribute);
                        _testSuiteElement.AppendChild(testCaseElement);
                        break;
                    }
                // Produces <testcase classname=".." name=".."><failure
                // type="Assert">failDescription</failure></testcase>.
                case TestResult.Fail:
                    {
                        testCaseElement.Attributes.Append(classnameAttribute);
                        testCaseElement.Attributes.Append(nameAttribute);
                        var testCaseNode = _testSuiteElement.AppendChild(testCaseElement);

                        var failureElement = _xmlDocument.CreateElement(string.Empty, "failure", string.Empty);
                        var typeAttribute = _xmlDocument.CreateAttribute("type");
                        typeAttribute.Value = "Assert";
                        failureElement.Attributes.Append(typeAttribute);
                        var textNode = _xmlDocument.CreateTextNode(failDescription);
                        testCaseNode.AppendChild(failureElement);
                        failureElement.AppendChild(textNode);
                        break;
                    }
                // Produces a testcase holding an empty <skipped/> child.
                case TestResult.Skipped:
                    {
                        testCaseElement.Attributes.Append(classnameAttribute);
                        testCaseElement.Attributes.Append(nameAttribute);
                        var testCaseNode = _testSuiteElement.AppendChild(testCaseElement);

                        var failureElement = _xmlDocument.CreateElement(string.Empty, "skipped", string.Empty);
                        testCaseNode.AppendChild(failureElement);
                        break;
                    }
                // Adds no element to the report.
                case TestResult.None:
                    {
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        internal void SaveTests(Stream outputStream)
        {
            // Reads the current count at save time, so results added after a save appear in the
            // next save.
            var testsAttribute = _xmlDocument.CreateAttribute("tests");
            testsAttribute.Value = _count.ToString();
            _testSuiteElement.Attributes.Append(testsAttribute);
            _xmlDocument.Save(outputStream);
        }
    }
}
