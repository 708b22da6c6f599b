using Catel.IoC;
using Catel.Messaging;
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
        bool? cancelledWhenClosed;
        RegistrationModel model;

        void OnComplete(int code)
        {
            cancelledWhenClosed = model.Cancelled;
        }

        [Fact]
        public void ButtonClearsCancelledBeforeTheDialogCloses()
        {
            model = new RegistrationModel();
            model.Cancelled = true;
            RegistrationDialogViewModel vm = new RegistrationDialogViewModel(model);
            vm.FirstName = "Ada";
            IMessageMediator mediator = ServiceLocator.Default.ResolveType<IMessageMediator>();
            mediator.Register<int>(this, OnComplete, "RegistrationComplete");

            vm.DoRegister.Execute();

            mediator.Unregister<int>(this, OnComplete, "RegistrationComplete");
            Assert.False(cancelledWhenClosed);
            Assert.Equal("Ada", model.FirstName);
        }
    }
}
