/*
 * Tests that the XML language files copied beside the test binary translate ids per culture.
 * RegisterShippedDictionaries registers one XmlLanguageDictionary per shipped culture. The tests
 * then set LanguageContext.Instance.Culture and read LanguageDictionary.Current, so registration
 * has to happen before the culture is set. The last test checks that each id and attribute pair in
 * the English file also translates in every other file.
 */
using System;
using System.Globalization;
using System.IO;
using RalleVan.Localization;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// The language files the build copies beside the program, read through LanguageContext as
    /// App.SetLanguageDictionary registers them.
    /// </summary>
    [Collection("Program state")]
    public class LanguageTests
    {
        /// <summary>
        /// SettingsTests also calls this. It registers seven cultures, each keyed by its
        /// CultureInfo and pointing at Resources\&lt;culture&gt;.xml under the base directory.
        /// </summary>
        internal static void RegisterShippedDictionaries()
        {
            foreach (string culture in new[] { "en-US", "de-DE", "es-ES", "fr-FR", "it-IT", "ja-JP", "zh-CN" })
            {
                LanguageDictionary.RegisterDictionary(CultureInfo.GetCultureInfo(culture),
                    new XmlLanguageDictionary(AppContext.BaseDirectory + "\\Resources\\" + culture + ".xml"));
            }
        }

        [Fact]
        public void ChoosingACultureChangesTheTexts()
        {
            RegisterShippedDictionaries();
            LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo("en-US");
            Assert.Equal("Pictures", LanguageDictionary.Current.Translate<string>("10", "Text"));

            LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo("de-DE");
            Assert.Equal("Bilder", LanguageDictionary.Current.Translate<string>("10", "Text"));
            // The German text for id 86 must keep its {0} placeholder so the caller's formatting
            // still has a slot to fill.
            Assert.Contains("{0}", LanguageDictionary.Current.Translate<string>("86", "Text"));
        }

        [Fact]
        public void MissingIdOrAttributeFallsBackAndUnknownCultureGetsADictionary()
        {
            RegisterShippedDictionaries();
            // en-GB has no file of its own, yet a dictionary is still found and gives the English
            // text for 128.
            LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo("en-GB");
            Assert.Equal("Register", LanguageDictionary.Current.Translate<string>("128", "Content"));
            // When no entry answers, Translate returns the id string itself, as both 9999 and 142
            // read as Text show.
            Assert.Equal("9999", LanguageDictionary.Current.Translate<string>("9999", "Text"));
            Assert.Equal("142", LanguageDictionary.Current.Translate<string>("142", "Text"));
        }

        [Fact]
        public void EveryFileHoldsEveryId()
        {
            string english = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "en-US.xml"));
            foreach (string culture in new[] { "de-DE", "es-ES", "fr-FR", "it-IT", "ja-JP", "zh-CN" })
            {
                XmlLanguageDictionary dictionary = new XmlLanguageDictionary(Path.Combine(AppContext.BaseDirectory, "Resources", culture + ".xml"));
                dictionary.Load();
                // Each match takes an Id and the attribute name written right after it in the
                // English file; for example, Id="10" Text= gives ("10", "Text"). A translation
                // equal to the id means the lookup fell back, so the entry is missing.
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(english, "Id=\"(\\d+)\" (\\w+)="))
                {
                    string id = m.Groups[1].Value;
                    Assert.NotEqual(id, dictionary.Translate<string>(id, m.Groups[2].Value));
                }
            }
        }
    }
}
