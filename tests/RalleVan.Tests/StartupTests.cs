/*
 * Checks that Config.xsd beside the test binary accepts the config file UltrasyncLib reports and
 * rejects a bad port. Validates reads the whole file with schema validation and returns false if
 * any validation event was raised.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using ElretraUltrasyncLib;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// Start-up validates the library's config file with the Config.xsd shipped beside the program
    /// before reading Config/Net/@SpokePort.
    /// </summary>
    [Collection("Program state")]
    public class StartupTests
    {
        static bool Validates(string file)
        {
            bool failed = false;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add(null, Path.Combine(AppContext.BaseDirectory, "Config.xsd"));
            settings.ValidationType = ValidationType.Schema;
            // With a handler attached, validation errors are reported here rather than thrown, so
            // every error sets the flag and the read goes on to the end.
            settings.ValidationEventHandler += (sender, args) => failed = true;
            // Reading every node is what drives the validation; nothing read is kept.
            using (XmlReader reader = XmlReader.Create(file, settings))
            {
                while (reader.Read()) ;
            }
            return !failed;
        }

        [Fact]
        public void ShippedSchemaAcceptsTheLibraryConfigAndRejectsABadPort()
        {
            string config = new UltrasyncLib().GetConfigFilePath();
            Assert.Contains("SpokePort=\"8216\"", File.ReadAllText(config));
            Assert.True(Validates(config));

            string bad = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // A SpokePort of 70000 lies above 65535, and the schema must refuse it.
            File.WriteAllText(bad, "<Config><Net SpokePort=\"70000\"/></Config>");
            Assert.False(Validates(bad));
        }
    }
}
