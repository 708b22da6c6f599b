using RalleVan.Models;
using RalleVan.ViewModels;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// The registration dialog's button: WizardWindow reads RegistrationModel.Cancelled after the
    /// dialog closes on "RegistrationComplete", and shuts down while it is still true.
    /// </summary>
    [Collection("Program state")]
    public class RegistrationTests
    {
        [Fact]
        public void ButtonClearsCancelledBeforeTheDialogCloses()
        {
            RegistrationModel model = new RegistrationModel();
            model.Cancelled = true;
            RegistrationDialogViewModel vm = new RegistrationDialogViewModel(model);
            vm.FirstName = "Ada";

            bool cancelledWhenClosed = TestSetup.OnMessage<int, bool>("RegistrationComplete", code => model.Cancelled, () => vm.DoRegister.Execute());

            Assert.False(cancelledWhenClosed);
            Assert.Equal("Ada", model.FirstName);
        }
    }
}
