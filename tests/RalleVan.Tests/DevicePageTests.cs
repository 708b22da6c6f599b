using RalleVan.ViewModels;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// Page 1's log-in: WizardWindow takes the user name and password from AuthenticateModel once
    /// the dialog has closed on "AuthenticationComplete".
    /// </summary>
    [Collection("Program state")]
    public class DevicePageTests
    {
        [Fact]
        public void LogInOkClosesTheDialogWithTheTypedCredentials()
        {
            AuthenticationDialogViewModel vm = new AuthenticationDialogViewModel("PC-2");
            vm.AuthenticateModel.Username = "ada";
            vm.AuthenticateModel.Password = "secret1";

            string seen = TestSetup.OnMessage<int, string>("AuthenticationComplete",
                code => vm.AuthenticateModel.Username + "/" + vm.AuthenticateModel.Password, () => vm.DoOK.Execute());

            Assert.Equal("ada/secret1", seen);
        }
    }
}
