/*
 * Tests the settings dialogs' view models. Each test runs a command inside TestSetup.OnMessage,
 * whose callback samples state when the named message arrives. Choosing a language must save it,
 * switch LanguageDictionary.Current before "LanguageChanged" goes out, and show the culture's
 * native name. OK on program settings must set SaveSettings before "ProgramSettingsComplete".
 */
using System.Globalization;
using RalleVan.Localization;
using RalleVan.Models;
using RalleVan.Properties;
using RalleVan.ViewModels;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// The settings flyout's dialogs: choosing a language, and the program settings' OK.
    /// </summary>
    [Collection("Program state")]
    public class SettingsTests
    {
        [Fact]
        public void ChoosingALanguageSavesItSwitchesTheTextsAndTellsTheWindow()
        {
            LanguageTests.RegisterShippedDictionaries();
            LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo("en-US");
            SelectLanguageViewModel vm = new SelectLanguageViewModel();

            // The callback reads id 3's text at the moment the message arrives, so the German
            // start proves the texts changed before the window was told.
            string textWhenTold = TestSetup.OnMessage<string, string>("LanguageChanged",
                language => language + ":" + LanguageDictionary.Current.Translate<string>("3", "Text"), () => vm.ChangeLanguage.Execute("de-DE"));

            Assert.Equal("de", Settings.Default.Language);
            Assert.StartsWith("de-DE:Wählen", textWhenTold);
            Assert.Equal(CultureInfo.GetCultureInfo("de-DE").NativeName, vm.PresentLanguage);
            // Restores en-US so later tests in this collection start from English.
            LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo("en-US");
        }

        [Fact]
        public void ProgramSettingsOkAsksForTheChoiceToBeSaved()
        {
            ProgramSettingsModel model = new ProgramSettingsModel();
            // Starts false, so a true read at the message can only come from DoOK.
            model.SaveSettings = false;
            ProgramSettingsDialogViewModel vm = new ProgramSettingsDialogViewModel(model);
            vm.SslEnabled = false;

            bool saveWhenClosed = TestSetup.OnMessage<int, bool>("ProgramSettingsComplete", code => model.SaveSettings, () => vm.DoOK.Execute());

            Assert.True(saveWhenClosed);
            Assert.False(model.SslEnabled);
        }
    }
}
